using System;

/// <summary>
/// A message that raises the music intensity for bonusDuration seconds (DynamicMusicController).
/// </summary>
[Serializable]
public class ListenAndInvoke
{
	public string messageName;
	public float bonusDuration;
}
