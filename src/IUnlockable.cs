/// <summary>
/// Implementers expose LevelUnlocked, a read-only int.
/// </summary>
public interface IUnlockable
{
	int LevelUnlocked { get; }
}
