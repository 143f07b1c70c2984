// It can be argued that this class isn't needed if you aren't using dependency injection
public class Singleton<T> where T : Singleton<T>, new()
{
    /// <summary>
    /// Static fields exist once per closed type T, so each subclass gets its own instance and flag.
    /// </summary>
    private static bool initialized = false;
    protected static bool Initialized { get { return initialized; } }
    private static T instance;


    /// <summary>
    /// Implicitly initializes the Singleton when it is first needed
    /// </summary>
    public static T Instance
    {
        get
        {
            // The instance is created on first access, and Init runs only once.
            if (instance == null)
            {
                instance = new T();
                if (!initialized)
                {
                    instance.Init();
                    initialized = true;
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Forces creation and Init ahead of first use.
    /// </summary>
    public static void Poke()
    {
        // Need to access the singleton to initialize it
        _ = Instance;
    }


    public virtual void Init()
    {
    }
}
