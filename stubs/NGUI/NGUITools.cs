// Stand-in for NGUI's NGUITools, NGUIText and RealTime: helpers that act on the engine stand-in.
using System;
using System.Text;
using UnityEngine;

public static class NGUITools
{
	public static int RandomRange(int min, int max)
	{
		if (min == max) return min;
		return UnityEngine.Random.Range(min, max + 1);
	}

	public static GameObject AddChild(GameObject parent)
	{
		return Attach(new GameObject(), parent);
	}

	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		return Attach(UnityEngine.Object.Instantiate(prefab) as GameObject, parent);
	}

	static GameObject Attach(GameObject go, GameObject parent)
	{
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0, imax = t.childCount; i < imax; ++i)
		{
			SetLayer(t.GetChild(i).gameObject, layer);
		}
	}

	public static void DestroyImmediate(UnityEngine.Object obj)
	{
		if (obj != null) UnityEngine.Object.DestroyImmediate(obj);
	}

	public static void DestroyChildren(Transform t)
	{
		if (t == null) return;
		for (int i = t.childCount - 1; i >= 0; --i)
		{
			UnityEngine.Object.Destroy(t.GetChild(i).gameObject);
		}
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		return go.GetComponentInParent<T>();
	}

	public static T FindInParents<T>(Transform trans) where T : Component
	{
		if (trans == null) return null;
		return trans.GetComponentInParent<T>();
	}
}

public static class NGUIText
{
	// Set by UILabel.UpdateNGUIText; the stand-in has no font, so glyphs are half the font size wide.
	public static int fontSize = 16;
	public static float spacingX = 0f;
	public static float spacingY = 0f;
	public static int rectWidth = 1000000;

	public static string EncodeColor(Color c)
	{
		int r = Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255f);
		int g = Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255f);
		int b = Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255f);
		return r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
	}

	public static string StripSymbols(string text)
	{
		if (text == null) return null;
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; ++i)
		{
			if (text[i] == '[')
			{
				int end = text.IndexOf(']', i);
				if (end > i)
				{
					string code = text.Substring(i + 1, end - i - 1);
					// NGUI's parser also removes [c], [/c], [sub], [sup], [url=...] and two-digit
					// alpha codes; this stub leaves them in the text.
					if (code == "-" || code == "b" || code == "/b" || code == "i" || code == "/i" || code == "u" || code == "/u" || code == "s" || code == "/s" || IsColorCode(code))
					{
						i = end;
						continue;
					}
				}
			}
			sb.Append(text[i]);
		}
		return sb.ToString();
	}

	static bool IsColorCode(string code)
	{
		if (code.Length != 6 && code.Length != 8) return false;
		foreach (char ch in code)
		{
			if (!Uri.IsHexDigit(ch)) return false;
		}
		return true;
	}

	// Breaks each line where it passes rectWidth; true when nothing had to break.
	public static bool WrapText(string text, out string finalText)
	{
		finalText = text ?? "";
		// NGUI wraps at word boundaries and also fails when the lines outgrow the rect's height;
		// this stub breaks at whichever character passes the width and never checks height.
		float glyph = fontSize * 0.5f + spacingX;
		StringBuilder sb = new StringBuilder(finalText.Length);
		bool fits = true;
		float w = 0f;
		foreach (char ch in finalText)
		{
			if (ch == '\n') w = 0f;
			else if (w + glyph > rectWidth && w > 0f)
			{
				sb.Append('\n');
				fits = false;
				w = glyph;
			}
			else w += glyph;
			sb.Append(ch);
		}
		finalText = sb.ToString();
		return fits;
	}

	public static Vector2 CalculatePrintedSize(string text)
	{
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		float glyph = fontSize * 0.5f + spacingX;
		float lineHeight = fontSize + spacingY;
		float maxWidth = 0f;
		int lines = 0;
		foreach (string line in StripSymbols(text).Split('\n'))
		{
			float w = 0f;
			++lines;
			for (int i = 0; i < line.Length; ++i)
			{
				if (w + glyph > rectWidth && w > 0f)
				{
					maxWidth = Mathf.Max(maxWidth, w);
					w = 0f;
					++lines;
				}
				w += glyph;
			}
			maxWidth = Mathf.Max(maxWidth, w);
		}
		return new Vector2(Mathf.Ceil(maxWidth), Mathf.Ceil(lines * lineHeight - spacingY));
	}
}

public static class RealTime
{
	public static float time { get { return Time.realtimeSinceStartup; } }
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
