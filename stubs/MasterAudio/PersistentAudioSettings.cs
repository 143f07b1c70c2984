// Stand-in for Master Audio's PersistentAudioSettings: mute and volume settings kept in PlayerPrefs and applied to MasterAudio.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public static class PersistentAudioSettings
	{
		const string MixerMutedKey = "MA_MixerMuted";
		const string MusicMutedKey = "MA_MusicMuted";
		const string MixerVolumeKey = "MA_MixerVolume";
		const string MusicVolumeKey = "MA_MusicVolume";

		public static bool MixerMuted
		{
			// Here an unset key reads as false, and as 1 for the volumes below, while Master
			// Audio's own properties are nullable and give null then.
			get { return PlayerPrefs.GetInt(MixerMutedKey, 0) != 0; }
			set
			{
				PlayerPrefs.SetInt(MixerMutedKey, value ? 1 : 0);
				MasterAudio.MixerMuted = value;
			}
		}

		public static bool MusicMuted
		{
			get { return PlayerPrefs.GetInt(MusicMutedKey, 0) != 0; }
			set
			{
				PlayerPrefs.SetInt(MusicMutedKey, value ? 1 : 0);
				MasterAudio.PlaylistsMuted = value;
			}
		}

		public static float MixerVolume
		{
			get { return PlayerPrefs.GetFloat(MixerVolumeKey, 1f); }
			set
			{
				PlayerPrefs.SetFloat(MixerVolumeKey, value);
				MasterAudio.MasterVolumeLevel = value;
			}
		}

		public static float MusicVolume
		{
			get { return PlayerPrefs.GetFloat(MusicVolumeKey, 1f); }
			set
			{
				PlayerPrefs.SetFloat(MusicVolumeKey, value);
				MasterAudio.PlaylistMasterVolume = value;
			}
		}

		// Applies the stored settings; a setting never stored leaves MasterAudio's value as it is.
		public static void RestoreMasterSettings()
		{
			if (PlayerPrefs.HasKey(MixerMutedKey))
				MasterAudio.MixerMuted = MixerMuted;
			if (PlayerPrefs.HasKey(MusicMutedKey))
				MasterAudio.PlaylistsMuted = MusicMuted;
			if (PlayerPrefs.HasKey(MixerVolumeKey))
				MasterAudio.MasterVolumeLevel = MixerVolume;
			if (PlayerPrefs.HasKey(MusicVolumeKey))
				MasterAudio.PlaylistMasterVolume = MusicVolume;
		}
	}
}
