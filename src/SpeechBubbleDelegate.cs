/// <summary>
/// Parameterless, void handler signature, invoked with no arguments.
/// </summary>
public delegate void SpeechBubbleDelegate();
