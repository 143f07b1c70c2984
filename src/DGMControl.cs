/// <summary>
/// Three values: None 0 (the default), Locked 1, Released 2.
/// </summary>
public enum DGMControl
{
	None,
	Locked,
	Released
}
