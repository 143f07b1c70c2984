/// <summary>
/// Up 0, Down 1, Right 2, Left 3; Right precedes Left.
/// </summary>
public enum HandleDirection
{
	Up,
	Down,
	Right,
	Left
}
