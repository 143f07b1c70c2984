using DarkTonic.MasterAudio;

/// <summary>
/// Sound effects by name, played through Master Audio.
/// </summary>
public class SoundManager : Singleton<SoundManager>
{
	public void PlayFX(string soundName)
	{
		MasterAudio.PlaySound(soundName);
	}
}
