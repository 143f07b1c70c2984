/*
 * Draws an immediate-mode debug panel that calls the ReviewGenerator on the same GameObject for a
 * chosen star rating. It lists every generated review until Clear is pressed. The selection grid
 * returns a zero-based index, so the rating passed is one higher.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// A quick and dirty debugger to check review outputs
/// Notes: Remember to comment out the lock functions in Generate()
/// </summary>
public class ReviewsTest : MonoBehaviour
{
    int stars = 2;
    string[] starGrid = new string[]{
		"1","2","3","4","5",
	};

    List<string> samples = new List<string>();

    StringBuilder sb = new StringBuilder();

    void OnGUI()
    {
        GUILayout.BeginArea(new Rect(50, 50, 500, Screen.height - 50));
        GUILayout.BeginHorizontal();
        GUILayout.Label("Stars: ");
        stars = GUILayout.SelectionGrid(stars, starGrid, starGrid.Length);
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Generate"))
        {
            // GetComponent runs on each press, so the ReviewGenerator must sit on this GameObject.
            string result = GetComponent<ReviewGenerator>().Generate(stars + 1);
            samples.Add(result);
        }
        if (GUILayout.Button("Clear"))
        {
            samples.Clear();
        }
        GUILayout.EndHorizontal();

        foreach (string s in samples)
        {
            GUILayout.Label(s);
        }

        GUILayout.EndArea();
    }
}
