// Stand-in for Master Audio's EventSounds: custom-event groups whose sounds are played through MasterAudio.PlaySound when the event is received.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class EventSounds : MonoBehaviour
	{
		public List<AudioEventGroup> userDefinedSounds = new List<AudioEventGroup>();

		public void ReceiveEvent(string customEventName, Vector3 originPoint)
		{
			foreach (AudioEventGroup group in userDefinedSounds)
			{
				if (group.customEventName != customEventName)
					continue;
				foreach (AudioEvent e in group.SoundEvents)
					MasterAudio.PlaySound(e.soundType, e.volume);
			}
		}
	}

	[Serializable]
	public class AudioEventGroup
	{
		public string customEventName;
		public List<AudioEvent> SoundEvents = new List<AudioEvent>();
	}

	[Serializable]
	public class AudioEvent
	{
		public string soundType;
		public float volume = 1f;
	}
}
