using UnityEngine;

namespace NORBERIO
{
	/// <summary>
	/// One long-lived service component of type T (server communication, purchases). Instance finds
	/// it in the scene or else creates it (kept across scene loads); Init runs once, from Awake or
	/// the first Instance access.
	/// </summary>
	public abstract class LGSingleton<T> : MonoBehaviour where T : LGSingleton<T>
	{
		private static T instance;
		private static bool initialized = false;

		public static bool Initialized
		{
			get { return initialized; }
		}

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<T>();
					if (instance == null)
					{
						GameObject go = new GameObject(typeof(T).Name);
						DontDestroyOnLoad(go);
						instance = go.AddComponent<T>();
					}
				}
				if (!initialized)
				{
					instance.InitOnce();
				}
				return instance;
			}
		}

		private void Awake()
		{
			if (instance == null)
			{
				instance = (T)this;
			}

			if (instance == this)
			{
				InitOnce();
			}
		}

		private void InitOnce()
		{
			if (initialized)
			{
				return;
			}

			initialized = true;
			Init();
		}

		protected virtual void Init()
		{
		}

		protected virtual void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
				initialized = false;
			}
		}
	}
}
