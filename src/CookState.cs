/// <summary>
/// Four values from EMPTY 0 to COOKED 3; default is EMPTY.
/// </summary>
public enum CookState
{
	EMPTY,
	COOKING,
	QUEUED,
	COOKED
}
