/// <summary>
/// Three values: UI 0 (the default), FlopCollect 1, FadeAway 2.
/// </summary>
public enum FloaterType
{
	UI,
	FlopCollect,
	FadeAway
}
