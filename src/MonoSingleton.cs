using UnityEngine;

/// <summary>
/// One component of type T. Instance finds it in the scene or, failing that, creates it, and runs
/// Init once. Subclasses may declare their own Awake; the first Instance access still runs Init.
/// </summary>
public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
	private static T instance;

	private bool initialized = false;
	private bool initializing = false;

	public bool Initialized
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
					instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
			}
			instance.InitOnce();
			return instance;
		}
	}

	private void Awake()
	{
		if (instance == null)
		{
			instance = (T)this;
		}
		InitOnce();
	}

	/// <summary>
	/// Initialized turns true after Init returns (SaveManager.Init returns early once it is set),
	/// and Init runs only once even if it reaches Instance itself.
	/// </summary>
	private void InitOnce()
	{
		if (initialized || initializing)
		{
			return;
		}

		initializing = true;
		try
		{
			Init();
		}
		finally
		{
			initializing = false;
			initialized = true;
		}
	}

	public virtual void Init()
	{
	}
}
