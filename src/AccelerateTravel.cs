/*
 * Declares a MonoBehaviour component that has no fields or methods.
 */
using UnityEngine;
using DG.Tweening;

public class AccelerateTravel : MonoBehaviour
{

}
