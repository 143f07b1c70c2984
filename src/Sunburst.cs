/*
 * Recolours the background sprite whenever a "SetSunburstColour" message delivers a colour.
 */
using UnityEngine;

public class Sunburst : MonoBehaviour 
{
	public UISprite bg;

	void Start()
	{
		Messenger.AddListener<Color>("SetSunburstColour", SetColour);
	}

	void SetColour(Color c)
	{
		bg.color = c;
	}
}
