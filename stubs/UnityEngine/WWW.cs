// Stand-in for Unity's WWW, AssetBundle, AssetBundleManifest, Caching and Hash128: downloads through HttpClient (loopback hosts, outside hosts redirected to a stand-in on this machine, and file:// only), bundles answer blank placeholder assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		readonly Task<byte[]> task;
		readonly string cacheKey;
		string failure;
		Texture2D tex;
		AssetBundle bundle;

		public string url { get; private set; }

		// Host or test setting: an outside host name to the base address of its stand-in on this machine.
		public static readonly Dictionary<string, string> hostRedirects = new Dictionary<string, string>();

		public WWW(string url) : this(url, (string)null) { }

		WWW(string url, string cacheKey)
		{
			this.url = url;
			this.cacheKey = cacheKey;
			byte[] cached = null;
			if (cacheKey != null)
			{
				lock (Caching.cache)
					Caching.cache.TryGetValue(cacheKey, out cached);
			}
			if (cached != null)
				task = Task.FromResult(cached);
			else
				task = Task.Run(() => Fetch(url));
		}

		public static WWW LoadFromCacheOrDownload(string url, Hash128 hash)
		{
			return new WWW(url, url + "#" + hash);
		}

		async Task<byte[]> Fetch(string u)
		{
			try
			{
				Uri uri = new Uri(u);
				if (uri.IsFile)
					return await File.ReadAllBytesAsync(uri.LocalPath);
				string redirect;
				lock (hostRedirects)
				{
					if (hostRedirects.TryGetValue(uri.Host, out redirect))
						uri = new Uri(new Uri(redirect), uri.PathAndQuery);
				}
				// Only the local machine can be reached here.
				if (!uri.IsLoopback)
				{
					failure = "Cannot resolve destination host";
					return null;
				}
				using (HttpResponseMessage r = await client.GetAsync(uri))
				{
					byte[] body = await r.Content.ReadAsByteArrayAsync();
					if (!r.IsSuccessStatusCode)
					{
						failure = (int)r.StatusCode + " " + r.ReasonPhrase;
						return body;
					}
					if (cacheKey != null)
					{
						lock (Caching.cache)
							Caching.cache[cacheKey] = body;
					}
					return body;
				}
			}
			catch (Exception e)
			{
				failure = e is UriFormatException ? "Malformed URL" : e.Message;
				return null;
			}
		}

		public override bool keepWaiting { get { return !task.IsCompleted; } }
		public bool isDone { get { return task.IsCompleted; } }
		/// <summary>
		/// Jumps from 0 to 1 when the download ends; Unity reports the fraction received while it
		/// runs.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }

		public string error
		{
			get
			{
				if (!isDone)
					return null;
				task.Wait();
				return failure;
			}
		}

		public byte[] bytes { get { return isDone ? task.Result ?? new byte[0] : new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

		public Texture2D texture
		{
			get
			{
				// One texture is made on first use and then reused, while Unity makes a new
				// Texture2D on each read.
				if (tex == null)
				{
					tex = new Texture2D(2, 2);
					tex.LoadImage(bytes);
				}
				return tex;
			}
		}

		public AssetBundle assetBundle
		{
			get
			{
				// Any finished download without an error gives a bundle, whatever its bytes; Unity
				// gives null for data that is not a bundle.
				if (bundle == null && isDone && error == null)
					bundle = new AssetBundle(Path.GetFileName(new Uri(url).AbsolutePath));
				return bundle;
			}
		}

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }

		/// <summary>
		/// Does nothing, so an unfinished download runs on; Unity's Dispose aborts it.
		/// </summary>
		public void Dispose() { }
	}

	public class AssetBundle : Object
	{
		readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public AssetBundle(string bundleName)
		{
			name = bundleName;
		}

		public Object mainAsset { get { return LoadAsset(name, typeof(GameObject)); } }

		// The bundle's contents cannot be read, so each asked asset is a blank one of the asked type, named as asked.
		public Object LoadAsset(string assetName, Type type)
		{
			string key = type.FullName + "/" + assetName;
			if (!loaded.TryGetValue(key, out Object o) || o == null)
			{
				o = Placeholder(assetName, type);
				loaded[key] = o;
			}
			return o;
		}

		public T LoadAsset<T>(string assetName) where T : Object { return LoadAsset(assetName, typeof(T)) as T; }

		public T[] LoadAllAssets<T>() where T : Object { return new[] { LoadAsset<T>(name) }; }

		public Object[] LoadAllAssets() { return new[] { mainAsset }; }

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (Object o in loaded.Values)
					DestroyImmediate(o);
			}
			loaded.Clear();
		}

		static Object Placeholder(string assetName, Type type)
		{
			Object o;
			if (type == typeof(AssetBundleManifest))
				o = new AssetBundleManifest();
			else if (type == typeof(GameObject) || type == typeof(Object))
				o = new GameObject(assetName, true);
			else if (typeof(Component).IsAssignableFrom(type))
				return new GameObject(assetName, true).AddComponent(type);
			else if (type.IsAssignableFrom(typeof(Texture2D)))
				o = new Texture2D(2, 2);
			else if (type == typeof(TextAsset))
				o = new TextAsset("");
			else if (typeof(ScriptableObject).IsAssignableFrom(type))
				o = ScriptableObject.CreateInstance(type);
			else
				o = (Object)Activator.CreateInstance(type);
			o.name = assetName;
			return o;
		}
	}

	public class AssetBundleManifest : Object
	{
		// No bundle list comes with the placeholder manifest.
		public string[] GetAllAssetBundles() { return new string[0]; }
		public string[] GetAllDependencies(string assetBundleName) { return new string[0]; }

		/// <summary>
		/// Derived from the bundle name alone with MD5, so it is the same for every build; Unity
		/// reads it from the built manifest.
		/// </summary>
		public Hash128 GetAssetBundleHash(string assetBundleName)
		{
			byte[] h = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(assetBundleName));
			return new Hash128(BitConverter.ToUInt32(h, 0), BitConverter.ToUInt32(h, 4), BitConverter.ToUInt32(h, 8), BitConverter.ToUInt32(h, 12));
		}
	}

	public struct Hash128 : IEquatable<Hash128>
	{
		readonly uint u0, u1, u2, u3;

		public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
		{
			u0 = u32_0;
			u1 = u32_1;
			u2 = u32_2;
			u3 = u32_3;
		}

		public bool isValid { get { return (u0 | u1 | u2 | u3) != 0; } }

		public bool Equals(Hash128 o) { return u0 == o.u0 && u1 == o.u1 && u2 == o.u2 && u3 == o.u3; }
		public override bool Equals(object o) { return o is Hash128 h && Equals(h); }
		public override int GetHashCode() { return HashCode.Combine(u0, u1, u2, u3); }
		public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }
		public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }
		public override string ToString() { return u0.ToString("x8") + u1.ToString("x8") + u2.ToString("x8") + u3.ToString("x8"); }
	}

	public static class Caching
	{
		// Downloads kept by LoadFromCacheOrDownload, keyed by url and hash; kept in memory only.
		internal static readonly Dictionary<string, byte[]> cache = new Dictionary<string, byte[]>();

		public static bool ready { get { return true; } }

		public static bool CleanCache()
		{
			lock (cache)
				cache.Clear();
			return true;
		}
	}
}
