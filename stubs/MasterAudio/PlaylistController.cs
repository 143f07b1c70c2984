// Stand-in for Master Audio's PlaylistController: keeps the current playlist, clip, pause state and volume, and fades the volume over the stepped frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class PlaylistController : MonoBehaviour
	{
		public class Playlist
		{
			public string playlistName;
		}

		public bool isAutoAdvance = true;

		Playlist currentPlaylist = new Playlist();
		PlaylistSource source;
		float volume = 1f;
		bool fading;
		float fadeFrom;
		float fadeTo;
		float fadeDuration;
		float fadeElapsed;
		Action fadeCallback;

		// Every active controller in the scene.
		public static List<PlaylistController> Instances
		{
			get { return new List<PlaylistController>(FindObjectsOfType<PlaylistController>()); }
		}

		public Playlist CurrentPlaylist
		{
			get { return currentPlaylist; }
		}

		public string PlaylistName
		{
			get { return currentPlaylist.playlistName; }
		}

		public PlaylistClip CurrentPlaylistClip { get; private set; }
		public bool IsPaused { get; private set; }
		public bool IsPlaying { get { return CurrentPlaylistClip != null; } }

		public PlaylistSource CurrentPlaylistSource
		{
			get
			{
				if (source == null)
					source = new PlaylistSource();
				return source;
			}
		}

		public PlaylistSource ActiveAudioSource
		{
			get { return CurrentPlaylistSource; }
		}

		public float PlaylistVolume
		{
			get { return volume; }
			set { volume = value; }
		}

		// Playlists hold no clips here, so a new playlist starts with nothing playing.
		public void ChangePlaylist(string playlistName, bool playFirstClip = true)
		{
			currentPlaylist = new Playlist { playlistName = playlistName };
			CurrentPlaylistClip = null;
			IsPaused = false;
		}

		public void TriggerPlaylistClip(string clipName)
		{
			PlaylistClip clip = new PlaylistClip(clipName);
			CurrentPlaylistClip = clip;
			CurrentPlaylistSource.clip = clip;
			CurrentPlaylistSource.time = 0f;
			IsPaused = false;
		}

		public void StopPlaylist(bool onlyFadingClip = false)
		{
			CurrentPlaylistClip = null;
			IsPaused = false;
		}

		public void PausePlaylist()
		{
			IsPaused = true;
		}

		public void ResumePlaylist()
		{
			IsPaused = false;
		}

		// Moves PlaylistVolume linearly to the target over the given seconds, then calls the callback; a new fade replaces it.
		public void FadeToVolume(float targetVolume, float fadeTime, Action callback = null)
		{
			if (fadeTime <= 0f)
			{
				fading = false;
				fadeCallback = null;
				volume = targetVolume;
				if (callback != null)
					callback();
				return;
			}
			fading = true;
			fadeFrom = volume;
			fadeTo = targetVolume;
			fadeDuration = fadeTime;
			fadeElapsed = 0f;
			fadeCallback = callback;
		}

		void Update()
		{
			if (!fading)
				return;
			fadeElapsed += Time.deltaTime;
			float t = Mathf.Clamp01(fadeElapsed / fadeDuration);
			volume = fadeFrom + (fadeTo - fadeFrom) * t;
			if (t < 1f)
				return;
			fading = false;
			Action callback = fadeCallback;
			fadeCallback = null;
			if (callback != null)
				callback();
		}
	}
}
