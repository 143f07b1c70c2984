/// <summary>
/// Five values, RANDOM 0 through TERMINAL 4; RANDOM is the default.
/// </summary>
public enum StreetType
{
	RANDOM,
	LURE,
	CHECK_IN,
	LOBBY,
	TERMINAL
}
