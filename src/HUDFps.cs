using System;
using System.Collections;
using System.Text;
using UnityEngine;

/// <summary>
/// Simple FPS counter that can be used for testing and development. Simply add to a GameObject and it will
/// display by default in the upper-left corner of the game window. The color of the results depends on the FPS
/// relative to the target frame rate.
/// </summary>
[AddComponentMenu("Utilities/HUDFPS")]
public class HUDFPS : MonoBehaviour
{
    public Rect startRect = new Rect(10f, 10f, 80f, 80f); // The rect the FPS display starts on
    public bool updateColor = true; // Do you want to have the color change depending on FPS?
    public bool allowDrag = true; // Do you want to allow the dragging of the FPS display

    public float frequency = 0.5f; // The update frequency of the fps display
    public int nbDecimal = 1; // Number of decimal after the point

    float accum = 0; // FPS accumulated over the interval
    int frames = 0; // Frames drawn over the interval
	string sFPS = string.Empty;

    protected Color color = Color.white; // The color of the GUI depending on the FPS
    protected GUIStyle style; // The style the text will be displayed at, based on the current GUISkin.
    protected StringBuilder sb = new StringBuilder();

	public SaveManager saveMan;
	private DateTimeOffset startTime;

	protected virtual void Start()
	{
		startTime = DateTimeOffset.Now;
	}

    protected virtual void OnEnable()
    {
		StartCoroutine(FPS());
    }
	
    protected virtual void Update()
    {
		// Adds this frame's rate scaled by timeScale, so a paused game adds 0.
		accum += Time.timeScale / Time.deltaTime;
		++frames;
    }

    IEnumerator FPS()
    {
        while (true)
        {
            // Update the FPS
            sb.Length = 0;

            // The first pass runs from OnEnable before any Update, so frames is 0 and fps is NaN.
            float fps = accum / frames;

 			// Builds a format such as "f1" from nbDecimal clamped to 0–10, e.g. 59.94 becomes
 			// "59.9".
 			sb.AppendFormat("f{0}", Mathf.Clamp(nbDecimal, 0, 10));
			sFPS = fps.ToString(sb.ToString());

			sb.Length = 0;
			sb.AppendFormat("{0} FPS\n", sFPS);

            // Integer division: a target of 60 gives green at 30 or more and red above 10. A
            // target of -1 gives 0, so every fps is green.
            if (fps >= Application.targetFrameRate / 2)
                color = Color.green;
            else if (fps > Application.targetFrameRate / 6)
                color = Color.red;
            else
                color = Color.yellow;

            accum = 0; frames = 0;

			// Hours is the hour component only, so elapsed time past 24 hours wraps.
			var deltaTime = DateTimeOffset.Now - startTime;
			sb.AppendFormat("{0:00}:{1:00}:{2:00}\n", deltaTime.Hours, deltaTime.Minutes, deltaTime.Seconds);
			sb.AppendFormat("Saving: {0}", Game.networkSavesEnabled ? "On" : "Off");

            // Wait for the update frequency
            yield return new WaitForSeconds(frequency);
        }
    }

    protected virtual void OnGUI()
    {
        // Copy the default label skin, change the colour and the alignement
        if (style == null)
        {
            style = new GUIStyle(GUI.skin.label);
            style.normal.textColor = Color.white;
            style.alignment = TextAnchor.MiddleCenter;
        }

        GUI.color = updateColor ? color : Color.white;
        // Keeping the returned rect is what lets a dragged window stay where it was dropped.
        startRect = GUI.Window(0, startRect, DoMyWindow, "");
    }

    protected virtual void DoMyWindow(int windowID)
    {
        GUI.Label(new Rect(0, 0, startRect.width, startRect.height), sb.ToString(), style);
        // The drag area covers the whole window, so it can be grabbed anywhere.
        if (allowDrag) GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
    }
}
