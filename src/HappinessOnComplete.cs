/// <summary>
/// Parameterless, void handler signature, called with no arguments.
/// </summary>
public delegate void HappinessOnComplete();
