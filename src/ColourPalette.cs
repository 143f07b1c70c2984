/*
 * Shared Color32 values, all fully opaque. The fields are static but not readonly, so an
 * assignment anywhere changes the colour for every user.
 */
using UnityEngine;

public static class ColourPalette
{
	// biege / navy backgrounds
	public static Color32 lightBiege 			= new Color32(249, 246, 226, 255);
	public static Color32 darkBiege 			= new Color32(226, 207, 169, 255);
	public static Color32 navyBlue 				= new Color32(0, 59, 112, 255);

	public static Color32 lightBlueTitleFill	= new Color32( 42, 214, 242, 255); // 2ad6f2

	public static Color32 greenHeader			= new Color32(130, 188, 000, 255);

	public static Color32 invalidRed			= new Color32(171, 22, 43, 255);
	public static Color32 stockPink				= new Color32(251, 116, 151, 255);

	public static Color32 radialBlue 			= new Color32(86, 212, 235, 255);
	
	public static Color32 yellowTextFill 		= new Color32(255, 209, 000, 255);
	
	public static Color32 cloudFillDefault 		= new Color32(120, 143, 151, 255);
	public static Color32 cloudFillSelect		= new Color32(62, 84, 98, 255);
	public static Color32 cloudSelect			= new Color32(136, 153, 170, 255);
}
