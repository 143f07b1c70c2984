/// <summary>
/// Returns the SaveManager singleton, which MonoSingleton finds or creates and initialises once.
/// </summary>
public static class GameSave
{
	public static SaveManager GetSaveManager()
	{
		return MonoSingleton<SaveManager>.Instance;
	}
}
