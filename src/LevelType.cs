/// <summary>
/// Two values: LOBBY 0, the default, and PLAYER 1.
/// </summary>
public enum LevelType
{
	LOBBY,
	PLAYER
}
