// Stand-in for Unity's Social API, Android Java bridge and web cameras: no game service, no Java, no camera unless a test sets one.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		string userName { get; }
		string id { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
	}

	// The default player: not signed in; sign-in fails unless a test sets acceptsSignIn.
	public class LocalUser : ILocalUser
	{
		public bool authenticated { get; set; }
		public string userName { get; set; } = "";
		public string id { get; set; } = "";
		public bool acceptsSignIn { get; set; }

		public void Authenticate(Action<bool> callback)
		{
			if (acceptsSignIn)
				authenticated = true;
			if (callback != null)
				callback(authenticated);
		}
	}

	public class Local : ISocialPlatform
	{
		public ILocalUser localUser { get; } = new LocalUser();
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		// A game-service plug-in or a test replaces the platform.
		public static ISocialPlatform Active { get; set; } = new Local();

		public static ILocalUser localUser { get { return Active.localUser; } }
	}

	public class AndroidJavaObject : IDisposable
	{
		public string className { get; private set; }

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		public T Call<T>(string methodName, params object[] args) { return default(T); }
		public void Call(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
		public void CallStatic(string methodName, params object[] args) { }
		public T GetStatic<T>(string fieldName) { return default(T); }
		public void Dispose() { }
	}

	// No Java runtime: every call answers the type's default.
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread() { return 0; }
	}

	public struct WebCamDevice
	{
		public string name { get; set; }
		public bool isFrontFacing { get; set; }
	}

	public class WebCamTexture : Texture
	{
		// Host/test: the cameras this device has (none by default).
		public static WebCamDevice[] devices { get; set; } = new WebCamDevice[0];

		public string deviceName { get; set; }
		public bool isPlaying { get; private set; }

		public WebCamTexture() { }

		public WebCamTexture(string deviceName)
		{
			this.deviceName = deviceName;
		}

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
	}
}
