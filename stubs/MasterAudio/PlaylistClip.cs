// Stand-in for the Unity audio clip and source that Master Audio's PlaylistController exposes (UnityEngine has no AudioClip/AudioSource here): a named clip with no sound data, and the source's loop flag and play position.
namespace DarkTonic.MasterAudio
{
	public class PlaylistClip
	{
		public PlaylistClip(string name)
		{
			this.name = name;
		}

		public string name { get; private set; }

		// No sound data, so the clip has no length.
		public float length
		{
			get { return 0f; }
		}
	}

	public class PlaylistSource
	{
		public PlaylistClip clip { get; set; }
		public bool loop { get; set; }
		public float time { get; set; }
	}
}
