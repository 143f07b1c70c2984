using UnityEngine;

/// <summary>
/// What the "SetToolTip" message shows: the text, the object it points at and the side it sits on.
/// </summary>
public class ToolTipInfo
{
	/// <summary>
	/// Numbered as ToolTip.pointers is ordered.
	/// </summary>
	public enum Side
	{
		Top,
		Left,
		Bottom,
		Right
	}

	public string title;
	public string desc;
	public Transform target;
	public Side side;
}
