/// <summary>
/// Thirteen values numbered 0 to 12, from Horizontal to BottomRightElbow.
/// </summary>
public enum FacadeTile
{
	Horizontal,
	Vertical,
	TopCap,
	BottomCap,
	TeeLeft,
	TeeRight,
	TeeTop,
	TeeBottom,
	Junction,
	TopLeftElbow,
	TopRightElbow,
	BottomLeftElbow,
	BottomRightElbow
}
