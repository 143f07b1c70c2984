using System;

/// <summary>
/// An inspector entry of DynamicMusicController's custom events.
/// </summary>
[Serializable]
public class DynamicMusicCustomEvent
{
}
