/*
 * One requirement row. It shows a check icon if the requirement's query finds any of the given
 * rooms and an x otherwise, and tints the background by the requirement's colour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
public class InRoomRequirement : MonoBehaviour {

	public tk2dSprite checkmark;
	public tk2dSprite bg;
	public Color origColour;
	
	public void Set( RoomRequirements.Base r, IEnumerable<OccupiableRoom> rooms) {
		if( r.Query( rooms).Any()) {
			checkmark.SetSprite( "Icon_check" );
		}
		else {
			checkmark.SetSprite( "Icon_x" );
		}
		
		if( r.Colour == Color.white) {
			bg.color = origColour;
		}
		else {
			// A fixed tint is used for any requirement whose colour is not white.
			bg.color = new Color32(226, 207, 169, 255);
		}
	}
}
