// Stand-in for Master Audio's MasterAudio: no sound is played; the asked sounds are recorded and stay playing until stopped.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
		public static readonly List<string> PlayedSounds = new List<string>();
		static readonly List<PlaySoundResult> playing = new List<PlaySoundResult>();

		public static float MasterVolumeLevel { get; set; } = 1f;
		public static float PlaylistMasterVolume { get; set; } = 1f;
		public static bool MixerMuted { get; set; }
		public static bool PlaylistsMuted { get; set; }

		/// <summary>
		/// Here delaySoundTime is ignored, and any name counts as played at once, even one naming
		/// no sound group, while Master Audio waits out the delay and plays no group that does not
		/// exist.
		/// </summary>
		public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f)
		{
			PlayedSounds.Add(sType);
			SoundGroupVariation variation = new SoundGroupVariation(sType, volumePercentage, pitch ?? 1f);
			PlaySoundResult result = new PlaySoundResult(variation);
			playing.Add(result);
			return result;
		}

		public static bool IsSoundGroupPlaying(string sType)
		{
			return playing.Exists(r => r.ActingVariation.SoundGroupName == sType);
		}

		public static void StopAllOfSound(string sType)
		{
			foreach (PlaySoundResult r in playing.FindAll(r => r.ActingVariation.SoundGroupName == sType))
				r.ActingVariation.Stop();
			playing.RemoveAll(r => r.ActingVariation.SoundGroupName == sType);
		}
	}

	public class PlaySoundResult
	{
		public PlaySoundResult(SoundGroupVariation variation)
		{
			ActingVariation = variation;
			SoundPlayed = true;
		}

		public bool SoundPlayed { get; private set; }
		public SoundGroupVariation ActingVariation { get; private set; }
	}

	public class SoundGroupVariation
	{
		public SoundGroupVariation(string soundGroupName, float volume, float pitch)
		{
			SoundGroupName = soundGroupName;
			Volume = volume;
			Pitch = pitch;
			IsPlaying = true;
		}

		public string SoundGroupName { get; private set; }
		public float Volume { get; private set; }
		public float Pitch { get; private set; }
		public bool IsPlaying { get; private set; }

		public void AdjustVolume(float volumePercentage)
		{
			Volume = volumePercentage;
		}

		public void Stop()
		{
			IsPlaying = false;
		}
	}
}
