/*
 * Shows one room requirement. Assigning Requirement sets the icon sprite and the paint tint. It
 * also picks the background colour: the inspector's origColour for a white requirement and a fixed
 * colour for any other.
 */
using UnityEngine;

public class RequirementButton : MonoBehaviour {

	public UISprite icon;
	public UISprite colour;
	public UISprite paintColour;
	public UILabel label;
	public GameObject checkMark;
	public Color origColour;

	private RoomRequirements.Base requirement;

	public RoomRequirements.Base Requirement
	{
		get { return requirement; }
		set
		{
			requirement = value;
			icon.spriteName = requirement.Icon;
			icon.MakePixelPerfect();
			paintColour.color = requirement.Colour;

			if(requirement.Colour == Color.white)
			{
				colour.color = origColour;
			}
			else
			{
				colour.color = new Color32(226, 207, 169, 255);
			}
		}
	}
}
