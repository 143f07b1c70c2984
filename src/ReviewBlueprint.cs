/*
 * Plain data holder pairing a format string with text.
 */
using UnityEngine;

public class ReviewBlueprint {
	public string format;
	public string text;
}
