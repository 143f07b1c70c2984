/*
 * Plain holder for one review: its star count, the reviewing monster and the review text.
 */
using UnityEngine;

public class ReviewData {

    public int stars;
    public MonsterData monster;
    public string text;

}
