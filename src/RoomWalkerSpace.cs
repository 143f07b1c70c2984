/// <summary>
/// Two values: Local 0, the default, and World 1.
/// </summary>
public enum RoomWalkerSpace
{
	Local,
	World
}
