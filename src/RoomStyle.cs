/*
 * Switches a room's look in the editor and at runtime: each style is a GameObject kept active only
 * while it is selected, and each paint colour maps swatch names to sprites that are tinted. Awake
 * first turns every style on, then Start keeps only currentStyle. SelectPaint loads the shared
 * colour swatch asset on first use.
 */
using UnityEngine;
using System;

[ExecuteInEditMode()]
public class RoomStyle : MonoBehaviour
{
	public Style[] styles;
	public Colorizer[] colorizers;
	
	public int currentStyle = 0;

    public string currentPaint = "blue";
    private static ColorSwatches colorSwatches;

	void Awake()
    {
		// Everything gets activated to make sure everything instantiates properly.
		for (int i = 0; i < styles.Length; i ++)
			if(styles[i].target)
				styles[i].target.SetActive(true);
	}
	
	public void Start ()
    {
		SelectStyle(currentStyle);
	}
	
	/// <summary>
	/// Shows only the style at index, but leaves currentStyle as it is; any index out of range
	/// hides them all.
	/// </summary>
	public void SelectStyle(int index)
    {
		for(int i = 0; i < styles.Length; i++)
        {
            if(styles[i].target)
        		styles[i].target.SetActive(i == index);
		}	
	}

    /// <summary>
    /// Picks styles by name; if several match, currentStyle is set to the last one.
    /// </summary>
    public void SelectStyle(string style)
    {
        for(int i = 0; i < styles.Length; i++)
        {
            if(styles[i].target)
            {
                bool select = (styles[i].style == style);
                styles[i].target.SetActive(select);

                if (select)
                    currentStyle = i;
            }
        }   
    }
	
	public void SelectPaint(string paint)
    {
        currentPaint = paint;
        PaintColourData paintData = DatabaseAsset<PaintColourData>.Get(paint);
        // Loaded once and shared by all instances.
        if(colorSwatches == null)
            colorSwatches =  Resources.Load<ColorSwatches>("Databases/Color Swatches");

	    foreach(Colorizer colorizer in colorizers)
		{
            if(colorizer.paintColour == this.currentPaint)
            {
                foreach (Colorizer.Group group in colorizer.groups)
                {
                    Color color = colorSwatches.GetColor(group.swatch);
                    if(group.sprites != null)
	                    foreach (tk2dBaseSprite sprite in group.sprites)
                            sprite.color = color;
                }
                // Only the first colorizer matching the paint is applied.
                break;
            }           
		}
	}

	[Serializable]
	public class Style
	{
		public GameObject target;
        public string style;
	}
	
	[Serializable]
	public class Colorizer
	{
		public string paintColour;
		public Group[] groups;
		
		[Serializable]
		public class Group
		{
            public string swatch;
            public tk2dBaseSprite[] sprites;
		}
	}
}
