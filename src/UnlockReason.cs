/// <summary>
/// A single value, Level, equal to 0.
/// </summary>
public enum UnlockReason
{
	Level
}
