// Stand-in for Unity's player loop: the object registry, lifecycle calls, frame stepping, destroys and level loading.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Engine
	{
		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
		static string s_ResourcesRoot;
		static string s_PersistentDataPath;
		static string s_PendingLevel;
		static bool s_PendingAdditive;
		static AsyncOperation s_PendingOperation;

		public static event Action frameUpdate;

		// Called by level loading after the old scene's objects are gone and before OnLevelWasLoaded: the host builds the named scene here.
		public static event Action<string> buildScene;

		// Level names in build order (LoadLevel(int) and loadedLevel use it); a level loaded by a new name is appended.
		public static readonly List<string> levelNames = new List<string>();

		// Set by Application.Quit (after OnApplicationQuit was sent); the host stops stepping.
		public static bool quitRequested { get; internal set; }

		public static string ResourcesRoot
		{
			get
			{
				// Resources are read from a Resources folder on disk. It is found by walking up
				// from the working directory, then from the app base directory, to the first
				// folder that also holds a src folder. Unity loads them from data packed into the
				// build.
				if (s_ResourcesRoot == null)
					s_ResourcesRoot = FindResourcesRoot(Directory.GetCurrentDirectory()) ?? FindResourcesRoot(AppContext.BaseDirectory) ?? Path.Combine(Directory.GetCurrentDirectory(), "Resources");
				return s_ResourcesRoot;
			}
			set
			{
				s_ResourcesRoot = value;
				Resources.ClearCache();
			}
		}

		public static string persistentDataPath
		{
			get
			{
				// By default this is one fixed folder under the system temp path, shared by every
				// run. Unity uses a per-platform user folder named from the project's company and
				// product settings.
				if (s_PersistentDataPath == null)
					s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "UnityPersistentData");
				return s_PersistentDataPath;
			}
			set { s_PersistentDataPath = value; }
		}

		static string FindResourcesRoot(string start)
		{
			for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
			{
				string r = Path.Combine(d.FullName, "Resources");
				if (Directory.Exists(r) && Directory.Exists(Path.Combine(d.FullName, "src")))
					return r;
			}
			return null;
		}

		public static void Step(float seconds)
		{
			if (s_PendingLevel != null)
				DoLoadLevel();
			Time.Advance(seconds);
			RunStarts();
			// No FixedUpdate pass runs anywhere in this loop, so code kept in FixedUpdate never
			// executes here. Unity calls FixedUpdate on its fixed timestep ahead of Update.
			foreach (MonoBehaviour mb in RunningBehaviours())
			{
				if (mb.isActiveAndEnabled)
					Messages.CallLifecycle(mb, "Update");
			}
			Invokes.Run();
			Coroutines.Run(false);
			foreach (MonoBehaviour mb in RunningBehaviours())
			{
				if (mb.isActiveAndEnabled)
					Messages.CallLifecycle(mb, "LateUpdate");
			}
			GUILayout.BeginPass();
			// OnGUI is called once per Step here, while Unity calls it several times a frame, once
			// for each GUI event such as layout and repaint.
			foreach (MonoBehaviour mb in RunningBehaviours())
			{
				if (mb.isActiveAndEnabled)
					Messages.CallLifecycle(mb, "OnGUI");
			}
			if (frameUpdate != null)
			{
				foreach (Action handler in frameUpdate.GetInvocationList())
				{
					try
					{
						handler();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
			Coroutines.Run(true);
			RunDestroys();
		}

		public static void Reset()
		{
			s_PendingLevel = null;
			s_PendingOperation = null;
			s_PendingDestroy.Clear();
			for (int pass = 0; pass < 3 && s_Objects.Count > 0; pass++)
			{
				foreach (GameObject go in s_Objects.ToArray())
				{
					if (!go.m_Destroyed && (object)go.m_Transform.m_Parent == null)
						DestroyNow(go);
				}
			}
			foreach (GameObject go in s_Objects)
				go.m_Destroyed = true;
			s_Objects.Clear();
			s_StartQueue.Clear();
			Coroutines.Clear();
			Invokes.Clear();
			Time.Clear();
			Resources.ClearCache();
			Application.ClearLevel();
			quitRequested = false;
		}

		static List<MonoBehaviour> RunningBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in s_Objects)
			{
				if (go.m_Destroyed || !go.activeInHierarchy)
					continue;
				foreach (Component c in go.m_Components)
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if ((object)mb != null && mb.m_Started && mb.m_Enabled && !mb.m_Destroyed)
						list.Add(mb);
				}
			}
			return list;
		}

		static void RunStarts()
		{
			while (s_StartQueue.Count > 0)
			{
				MonoBehaviour[] batch = s_StartQueue.ToArray();
				s_StartQueue.Clear();
				foreach (MonoBehaviour mb in batch)
				{
					mb.m_StartQueued = false;
					if (mb.m_Started || !mb.isActiveAndEnabled)
						continue;
					mb.m_Started = true;
					Messages.CallLifecycle(mb, "Start");
				}
			}
		}

		internal static void Register(GameObject go)
		{
			s_Objects.Add(go);
		}

		internal static IEnumerable<GameObject> SceneObjects()
		{
			foreach (GameObject go in s_Objects.ToArray())
			{
				if (!go.m_Destroyed)
					yield return go;
			}
		}

		internal static int RootIndex(GameObject go)
		{
			int i = 0;
			foreach (GameObject o in s_Objects)
			{
				if ((object)o == go)
					return i;
				if ((object)o.m_Transform.m_Parent == null && !o.m_Destroyed)
					i++;
			}
			return 0;
		}

		internal static IEnumerable<Object> FindObjects(Type type, bool firstOnly)
		{
			foreach (GameObject go in SceneObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
				{
					yield return go;
					continue;
				}
				foreach (Component c in go.m_Components.ToArray())
				{
					if (!c.m_Destroyed && type.IsInstanceOfType(c))
						yield return c;
				}
			}
		}

		internal static IEnumerable<GameObject> Descendants(GameObject go, bool includeSelf)
		{
			if (includeSelf)
				yield return go;
			foreach (Transform c in go.m_Transform.m_Children.ToArray())
			{
				foreach (GameObject d in Descendants(c.m_GameObject, true))
					yield return d;
			}
		}

		internal static IEnumerable<Component> ComponentsInChildren(GameObject go, Type type, bool includeInactive)
		{
			foreach (GameObject d in Descendants(go, true))
			{
				if (!d.VisibleToSearch(includeInactive))
					continue;
				foreach (Component c in d.m_Components.ToArray())
				{
					if (!c.m_Destroyed && type.IsInstanceOfType(c))
						yield return c;
				}
			}
		}

		internal static Component CreateComponent(GameObject go, Type type)
		{
			Component.s_Creating = go;
			Component c;
			try
			{
				c = (Component)Activator.CreateInstance(type, true);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				throw e.InnerException;
			}
			finally
			{
				Component.s_Creating = null;
			}
			c.m_GameObject = go;
			go.m_Components.Add(c);
			Cloner.FillEmpty(c);
			return c;
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent: cannot add " + type);
				return null;
			}
			if (type == typeof(Transform))
				return go.m_Transform;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
				{
					if (t != null && (object)go.GetComponent(t) == null)
						AddComponent(go, t);
				}
			}
			Component c = CreateComponent(go, type);
			if (!go.m_Asset && go.activeInHierarchy)
				Activate(c);
			return c;
		}

		// Awake (once) and OnEnable for a component whose object has become active in the scene.
		internal static void Activate(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb == null || mb.m_Destroyed)
				return;
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Messages.CallLifecycle(mb, "Awake");
			}
			if (mb.isActiveAndEnabled)
				Enable(mb);
		}

		static void Enable(MonoBehaviour mb)
		{
			Messages.CallLifecycle(mb, "OnEnable");
			if (!mb.m_Started && !mb.m_StartQueued)
			{
				mb.m_StartQueued = true;
				s_StartQueue.Add(mb);
			}
		}

		static void Deactivate(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb == null || mb.m_Destroyed || !mb.m_Awoken)
				return;
			if (mb.m_Enabled)
				Messages.CallLifecycle(mb, "OnDisable");
			Coroutines.StopAll(mb);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if ((object)mb == null || (object)mb.m_GameObject == null || mb.m_GameObject.m_Asset || !mb.m_GameObject.activeInHierarchy || !mb.m_Awoken)
				return;
			if (mb.m_Enabled)
				Enable(mb);
			else
				Messages.CallLifecycle(mb, "OnDisable");
		}

		// Runs a change to activeSelf or to the parent, then sends Awake/OnEnable/OnDisable to the objects whose activeInHierarchy changed.
		internal static void ChangeActivation(Transform t, Action change)
		{
			List<GameObject> subtree = new List<GameObject>(Descendants(t.m_GameObject, true));
			bool[] before = new bool[subtree.Count];
			for (int i = 0; i < subtree.Count; i++)
				before[i] = subtree[i].activeInHierarchy;
			change();
			for (int i = 0; i < subtree.Count; i++)
			{
				GameObject go = subtree[i];
				if (go.m_Asset || go.m_Destroyed)
					continue;
				bool after = go.activeInHierarchy;
				if (after == before[i])
					continue;
				foreach (Component c in go.m_Components.ToArray())
				{
					if (!go.m_Destroyed && go.activeInHierarchy == after)
					{
						if (after)
							Activate(c);
						else
							Deactivate(c);
					}
				}
			}
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			foreach (KeyValuePair<Object, float> p in s_PendingDestroy)
			{
				if ((object)p.Key == obj)
					return;
			}
			s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
		}

		static void RunDestroys()
		{
			List<KeyValuePair<Object, float>> due = s_PendingDestroy.FindAll(p => p.Value <= Time.time);
			s_PendingDestroy.RemoveAll(p => p.Value <= Time.time);
			foreach (KeyValuePair<Object, float> p in due)
			{
				if (!p.Key.m_Destroyed)
					DestroyNow(p.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			if ((object)go != null)
			{
				List<GameObject> all = new List<GameObject>(Descendants(go, true));
				foreach (GameObject g in all)
				{
					bool active = !g.m_Asset && g.activeInHierarchy;
					foreach (Component c in g.m_Components.ToArray())
						EndComponent(c, active);
				}
				if ((object)go.m_Transform.m_Parent != null)
					go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
				foreach (GameObject g in all)
				{
					g.m_Destroyed = true;
					foreach (Component c in g.m_Components)
						c.m_Destroyed = true;
					s_Objects.Remove(g);
				}
				return;
			}
			Component comp = obj as Component;
			if ((object)comp != null)
			{
				if (comp is Transform)
				{
					Debug.LogError("Destroying the transform component is not allowed.");
					return;
				}
				// A component is removed here even when another component on the object requires
				// it. Unity refuses that removal with an error and keeps the component.
				GameObject owner = comp.m_GameObject;
				EndComponent(comp, !owner.m_Asset && owner.activeInHierarchy);
				comp.m_Destroyed = true;
				owner.m_Components.Remove(comp);
				return;
			}
			ScriptableObject so = obj as ScriptableObject;
			if ((object)so != null)
			{
				Messages.CallLifecycle(so, "OnDisable");
				Messages.CallLifecycle(so, "OnDestroy");
			}
			obj.m_Destroyed = true;
		}

		static void EndComponent(Component c, bool active)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb == null || mb.m_Destroyed)
				return;
			if (active && mb.m_Enabled && mb.m_Awoken)
				Messages.CallLifecycle(mb, "OnDisable");
			if (mb.m_Awoken)
				Messages.CallLifecycle(mb, "OnDestroy");
			Coroutines.StopAll(mb);
			Invokes.Cancel(mb, null);
		}

		internal static AsyncOperation QueueLevel(string name, bool additive)
		{
			s_PendingLevel = name;
			s_PendingAdditive = additive;
			s_PendingOperation = new AsyncOperation();
			return s_PendingOperation;
		}

		static void DoLoadLevel()
		{
			string name = s_PendingLevel;
			bool additive = s_PendingAdditive;
			AsyncOperation op = s_PendingOperation;
			s_PendingLevel = null;
			s_PendingOperation = null;
			if (!additive)
			{
				foreach (GameObject go in s_Objects.ToArray())
				{
					if (!go.m_Destroyed && (object)go.m_Transform.m_Parent == null && !go.m_Kept)
						DestroyNow(go);
				}
			}
			int index = levelNames.IndexOf(name);
			// A name that is not yet listed is added and loaded here. Unity refuses to load a
			// scene missing from the build settings and logs an error.
			if (index < 0)
			{
				levelNames.Add(name);
				index = levelNames.Count - 1;
			}
			if (!additive)
				Application.SetLevel(name, index);
			Action<string> builder = buildScene;
			if (builder != null)
				builder(name);
			foreach (GameObject go in SceneObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				foreach (Component c in go.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if ((object)mb != null && !mb.m_Destroyed && mb.m_Awoken)
						Messages.CallLifecycle(mb, "OnLevelWasLoaded", index);
				}
			}
			if (op != null)
				op.Complete();
		}

		// Sends a message such as OnApplicationPause(bool) or OnApplicationQuit to every active MonoBehaviour.
		public static void SendToAll(string methodName, object value = null)
		{
			foreach (GameObject go in SceneObjects())
			{
				if (go.activeInHierarchy)
					Messages.Send(go, methodName, value, value != null);
			}
		}
	}
}
