/// <summary>
/// Four values, THING 0, ROOM 1, ANIMAL 2, THEME 3.
/// </summary>
public enum RequirementCategory
{
	THING,
	ROOM,
	ANIMAL,
	THEME
}
