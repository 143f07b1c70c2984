// Stand-in for Unity's Resources: loads assets from the files under Engine.ResourcesRoot.
// Formats (path = file path under the root without extension, case-insensitive):
// - .txt .csv .bytes .xml: a TextAsset named after the file (text and bytes).
// - .json: a ScriptableObject of the asked type, or of the type named in its "$type" field (needed when the caller asks for Object);
//   other keys set serialized fields by name (public or [SerializeField]; enums as names; structs such as Vector3 as [x,y,z] or
//   {"x":..}; lists/arrays as arrays; [Serializable] classes as objects; another asset as the string "Resources:path").
// - .prefab.json, or a .json whose top object has "components" or "children": a prefab GameObject (an inactive template, not in
//   the scene) {"name", "active", "tag", "layer", "position":[x,y,z], "rotation":[euler x,y,z], "scale":[x,y,z],
//   "components":[{"$type":"TypeName", field: value...}], "children":[same]}; "Child:path/in/prefab" ("" = root) refers to an
//   object of the same prefab (a field of Component type gets that object's component). Load<SomeComponent> returns the root's component.
// - any other file (.png, .wav...): a blank placeholder of the asked type (Texture2D/AudioClip when the asked type is abstract).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		static readonly string[] s_TextExtensions = { ".txt", ".csv", ".bytes", ".xml", ".html", ".htm", ".yaml" };
		static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".gif", ".bmp", ".exr" };
		static readonly string[] s_AudioExtensions = { ".wav", ".mp3", ".ogg", ".aif", ".aiff" };

		// Engine.Reset starts a new run: the assets loaded in the last one are gone, as they are when a player restarts.
		internal static void ClearCache()
		{
			foreach (Object o in s_Cache.Values)
			{
				GameObject go = o as GameObject;
				if ((object)go != null)
				{
					foreach (Component c in go.GetComponentsInChildren<Component>(true))
						c.m_Destroyed = true;
					foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
						t.gameObject.m_Destroyed = true;
				}
				else if ((object)o != null)
					o.m_Destroyed = true;
			}
			s_Cache.Clear();
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance ?? typeof(Object);
			string key = Normalize(path);
			Object asset;
			// The cache is keyed by path alone, so a later Load of the same path asking for
			// another type gets the first object through Fit, or null. For example,
			// Load<TextAsset>("data") on data.json caches a TextAsset, and a later
			// Load<MyConfig>("data") then returns null. Unity can load differently typed assets
			// from one path.
			if (!s_Cache.TryGetValue(key, out asset) || !Object.IsAlive(asset))
			{
				string file = FindFile(key);
				if (file == null)
					return null;
				asset = LoadFile(file, type);
				if (!Object.IsAlive(asset))
					return null;
				s_Cache[key] = asset;
			}
			return Fit(asset, type);
		}

		static Object Fit(Object asset, Type type)
		{
			if (type.IsInstanceOfType(asset))
				return asset;
			GameObject go = asset as GameObject;
			if ((object)go != null && typeof(Component).IsAssignableFrom(type))
				return go.GetComponent(type);
			return null;
		}

		public static Object[] LoadAll(string path)
		{
			return LoadAll(path, typeof(Object));
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in LoadAll(path, typeof(T)))
				list.Add((T)o);
			return list.ToArray();
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> list = new List<Object>();
			string key = Normalize(path);
			string dir = FindPath(key, true);
			if (dir == null)
			{
				Object single = Load(key, systemTypeInstance);
				if (single != null)
					list.Add(single);
				return list.ToArray();
			}
			List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
			files.Sort(StringComparer.Ordinal);
			HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (string file in files)
			{
				if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
					continue;
				string rel = Path.GetRelativePath(Engine.ResourcesRoot, file).Replace('\\', '/');
				string assetPath = StripExtension(rel);
				if (!seen.Add(assetPath))
					continue;
				Object o = Load(assetPath, systemTypeInstance);
				if (o != null)
					list.Add(o);
			}
			return list.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Nothing is unloaded, and the returned operation is already complete, whereas Unity
			// frees assets that nothing references.
			return new AsyncOperation(true);
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			// Only the cache entry is dropped: the object stays alive, and the next Load of that
			// path builds a new object. GameObjects are accepted as well, while Unity refuses
			// GameObjects and components here.
			foreach (KeyValuePair<string, Object> p in new List<KeyValuePair<string, Object>>(s_Cache))
			{
				if ((object)p.Value == assetToUnload)
					s_Cache.Remove(p.Key);
			}
		}

		static string Normalize(string path)
		{
			return (path ?? "").Replace('\\', '/').Trim('/');
		}

		static string StripExtension(string rel)
		{
			string name = Path.GetFileName(rel);
			// Everything from the first dot onward is cut, so "level.1.txt" is found as "level".
			// Unity strips only the last extension and expects "level.1".
			int dot = name.IndexOf('.');
			return dot < 0 ? rel : rel.Substring(0, rel.Length - name.Length + dot);
		}

		// The file or folder for a path relative to the root, matching names case-insensitively.
		static string FindPath(string path, bool folder)
		{
			string current = Engine.ResourcesRoot;
			if (!Directory.Exists(current))
				return null;
			if (path.Length == 0)
				return folder ? current : null;
			string[] parts = path.Split('/');
			for (int i = 0; i < parts.Length; i++)
			{
				bool last = i == parts.Length - 1;
				string found = null;
				if (!last || folder)
				{
					foreach (string d in Directory.GetDirectories(current))
					{
						if (string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase))
						{
							found = d;
							break;
						}
					}
				}
				else
				{
					string best = null;
					int bestRank = int.MaxValue;
					foreach (string f in Directory.GetFiles(current))
					{
						string name = Path.GetFileName(f);
						if (name.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
							continue;
						if (!string.Equals(StripExtension(name), parts[i], StringComparison.OrdinalIgnoreCase))
							continue;
						// When several files share a name, the file with the lowest rank is chosen
						// whatever type was asked: .prefab.json first, then .json, then text, then
						// others. With hero.prefab.json and hero.txt side by side,
						// Load<TextAsset>("hero") builds the prefab, Fit rejects it, and the call
						// returns null. Unity returns only assets of the asked type.
						int rank = Rank(name);
						if (rank < bestRank)
						{
							best = f;
							bestRank = rank;
						}
					}
					found = best;
				}
				if (found == null)
					return null;
				current = found;
			}
			return current;
		}

		static int Rank(string name)
		{
			string lower = name.ToLowerInvariant();
			if (lower.EndsWith(".prefab.json"))
				return 0;
			if (lower.EndsWith(".json"))
				return 1;
			return Array.IndexOf(s_TextExtensions, Path.GetExtension(lower)) >= 0 ? 2 : 3;
		}

		static string FindFile(string path)
		{
			return FindPath(path, false);
		}

		static Object LoadFile(string file, Type type)
		{
			string name = StripExtension(Path.GetFileName(file));
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (Array.IndexOf(s_TextExtensions, ext) >= 0)
				return new TextAsset(name, File.ReadAllBytes(file));
			if (ext == ".json")
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
				{
					JsonElement root = doc.RootElement;
					bool prefab = file.EndsWith(".prefab.json", StringComparison.OrdinalIgnoreCase) || (root.ValueKind == JsonValueKind.Object && (root.TryGetProperty("components", out _) || root.TryGetProperty("children", out _)));
					if (prefab)
						return Json.BuildPrefab(root, name);
					// A .json file becomes a TextAsset only when exactly TextAsset is asked and
					// the file is not prefab-shaped. An untyped Load of a .json file without
					// "$type" returns null, whereas Unity treats every .json file under Resources
					// as a TextAsset.
					if (type == typeof(TextAsset))
						return new TextAsset(name, File.ReadAllBytes(file));
					return Json.BuildAsset(root, type, name);
				}
			}
			Type placeholder = type;
			if (placeholder.IsAbstract || placeholder == typeof(Object))
			{
				if (Array.IndexOf(s_ImageExtensions, ext) >= 0)
					placeholder = FindType("UnityEngine.Texture2D");
				else if (Array.IndexOf(s_AudioExtensions, ext) >= 0)
					placeholder = FindType("UnityEngine.AudioClip");
				else
					placeholder = null;
			}
			if (placeholder == null || placeholder.IsAbstract || typeof(Component).IsAssignableFrom(placeholder) || placeholder == typeof(GameObject))
				return null;
			Object o = (Object)Cloner.NewInstance(placeholder);
			o.m_Name = name;
			return o;
		}

		// A type by full or short name, across the loaded assemblies.
		internal static Type FindType(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			Type found;
			if (s_Types.TryGetValue(name, out found))
				return found;
			Type byShortName = null;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type t in types)
				{
					if (t == null)
						continue;
					if (t.FullName == name)
					{
						found = t;
						break;
					}
					if (byShortName == null && t.Name == name)
						byShortName = t;
				}
				if (found != null)
					break;
			}
			found = found ?? byShortName;
			if (found != null)
				s_Types[name] = found;
			return found;
		}
	}

	// Builds assets and prefabs from JSON (see the formats at the top of CoreResources.cs).
	internal static class Json
	{
		internal static Object BuildAsset(JsonElement root, Type asked, string name)
		{
			if (root.ValueKind != JsonValueKind.Object)
				return null;
			Type type = AssetType(root, asked);
			if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type))
				return null;
			ScriptableObject so = ScriptableObject.Construct(type);
			so.m_Name = name;
			Fill(so, root, null);
			ScriptableObject.Enable(so);
			return so;
		}

		static Type AssetType(JsonElement obj, Type asked)
		{
			JsonElement t;
			if (obj.TryGetProperty("$type", out t))
			{
				Type named = Resources.FindType(t.GetString());
				if (named != null && (asked.IsAssignableFrom(named) || typeof(Component).IsAssignableFrom(asked)))
					return named;
				return null;
			}
			return asked.IsAbstract ? null : asked;
		}

		sealed class PrefabContext
		{
			internal GameObject root;
			internal List<KeyValuePair<Component, JsonElement>> pending = new List<KeyValuePair<Component, JsonElement>>();
		}

		internal static GameObject BuildPrefab(JsonElement root, string name)
		{
			PrefabContext ctx = new PrefabContext();
			ctx.root = BuildObject(root, name, null, ctx);
			foreach (KeyValuePair<Component, JsonElement> p in ctx.pending)
				Fill(p.Key, p.Value, ctx);
			return ctx.root;
		}

		static GameObject BuildObject(JsonElement e, string name, Transform parent, PrefabContext ctx)
		{
			JsonElement v;
			if (e.TryGetProperty("name", out v))
				name = v.GetString();
			GameObject go = new GameObject(name, true);
			if (e.TryGetProperty("active", out v))
				go.m_ActiveSelf = v.GetBoolean();
			if (e.TryGetProperty("tag", out v))
				go.tag = v.GetString();
			if (e.TryGetProperty("layer", out v))
				go.layer = v.GetInt32();
			Transform t = go.m_Transform;
			if (e.TryGetProperty("position", out v))
				t.localPosition = (Vector3)Value(typeof(Vector3), v, ctx);
			if (e.TryGetProperty("rotation", out v))
				t.localEulerAngles = (Vector3)Value(typeof(Vector3), v, ctx);
			if (e.TryGetProperty("scale", out v))
				t.localScale = (Vector3)Value(typeof(Vector3), v, ctx);
			if ((object)parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			if (e.TryGetProperty("components", out v))
			{
				foreach (JsonElement ce in v.EnumerateArray())
				{
					JsonElement tn;
					Type type = ce.TryGetProperty("$type", out tn) ? Resources.FindType(tn.GetString()) : null;
					if (type == null || !typeof(Component).IsAssignableFrom(type))
					{
						Debug.LogError("Prefab " + name + ": unknown component type " + (type == null ? ce.GetRawText() : type.Name));
						continue;
					}
					Component c = (object)go.GetComponent(type) != null && (type == typeof(Transform)) ? go.m_Transform : AddTemplateComponent(go, type);
					ctx.pending.Add(new KeyValuePair<Component, JsonElement>(c, ce));
				}
			}
			if (e.TryGetProperty("children", out v))
			{
				foreach (JsonElement ch in v.EnumerateArray())
					BuildObject(ch, "GameObject", t, ctx);
			}
			return go;
		}

		static Component AddTemplateComponent(GameObject go, Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type r in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
				{
					if (r != null && !r.IsAbstract && (object)go.GetComponent(r) == null)
						AddTemplateComponent(go, r);
				}
			}
			return Engine.CreateComponent(go, type);
		}

		static void Fill(object target, JsonElement obj, PrefabContext ctx)
		{
			Type type = target.GetType();
			Dictionary<string, FieldInfo> fields = new Dictionary<string, FieldInfo>();
			foreach (FieldInfo f in Cloner.SerializedFields(type))
			{
				string n = f.Name.StartsWith("<") ? f.Name.Substring(1, f.Name.IndexOf('>') - 1) : f.Name;
				if (!fields.ContainsKey(n))
					fields[n] = f;
				foreach (Serialization.FormerlySerializedAsAttribute a in f.GetCustomAttributes(typeof(Serialization.FormerlySerializedAsAttribute), false))
				{
					if (!fields.ContainsKey(a.oldName))
						fields[a.oldName] = f;
				}
			}
			foreach (JsonProperty p in obj.EnumerateObject())
			{
				if (p.Name.StartsWith("$"))
					continue;
				FieldInfo f;
				if (fields.TryGetValue(p.Name, out f))
				{
					f.SetValue(target, Value(f.FieldType, p.Value, ctx));
					continue;
				}
				PropertyInfo prop = Cloner.IsStub(type) ? type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public) : null;
				if (prop != null && prop.CanWrite && prop.GetIndexParameters().Length == 0)
				{
					prop.SetValue(target, Value(prop.PropertyType, p.Value, ctx));
					continue;
				}
				Debug.LogWarning("Resources: " + type.Name + " has no serialized field " + p.Name);
			}
		}

		static object Value(Type ft, JsonElement e, PrefabContext ctx)
		{
			if (e.ValueKind == JsonValueKind.Null)
				return ft.IsValueType ? Activator.CreateInstance(ft) : null;
			if (ft == typeof(string))
				return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (ft.IsEnum)
			{
				if (e.ValueKind == JsonValueKind.Number)
					return Enum.ToObject(ft, e.GetInt64());
				return Enum.Parse(ft, e.GetString(), true);
			}
			if (ft == typeof(bool))
				return e.ValueKind == JsonValueKind.String ? bool.Parse(e.GetString()) : e.GetBoolean();
			if (ft.IsPrimitive || ft == typeof(decimal))
			{
				if (e.ValueKind == JsonValueKind.String)
					return Convert.ChangeType(e.GetString(), ft, System.Globalization.CultureInfo.InvariantCulture);
				return Convert.ChangeType(e.GetDouble(), ft, System.Globalization.CultureInfo.InvariantCulture);
			}
			if (typeof(Object).IsAssignableFrom(ft))
				return Reference(ft, e, ctx);
			if (ft.IsArray)
			{
				Type et = ft.GetElementType();
				List<object> items = new List<object>();
				foreach (JsonElement item in e.EnumerateArray())
					items.Add(Value(et, item, ctx));
				Array array = Array.CreateInstance(et, items.Count);
				for (int i = 0; i < items.Count; i++)
					array.SetValue(items[i], i);
				return array;
			}
			if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = ft.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(ft);
				foreach (JsonElement item in e.EnumerateArray())
					list.Add(Value(et, item, ctx));
				return list;
			}
			Type actual = ft;
			JsonElement tn;
			if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("$type", out tn))
				actual = Resources.FindType(tn.GetString()) ?? ft;
			object obj = Cloner.NewInstance(actual);
			if (e.ValueKind == JsonValueKind.Array && actual.IsValueType)
			{
				int i = 0;
				List<JsonElement> values = new List<JsonElement>(e.EnumerateArray());
				foreach (FieldInfo f in actual.GetFields(BindingFlags.Instance | BindingFlags.Public))
				{
					if (i < values.Count)
						f.SetValue(obj, Value(f.FieldType, values[i++], ctx));
				}
				return obj;
			}
			if (actual.IsValueType)
			{
				foreach (JsonProperty p in e.EnumerateObject())
				{
					FieldInfo f = actual.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (f != null)
						f.SetValue(obj, Value(f.FieldType, p.Value, ctx));
				}
				return obj;
			}
			Cloner.FillEmpty(obj);
			Fill(obj, e, ctx);
			return obj;
		}

		static Object Reference(Type ft, JsonElement e, PrefabContext ctx)
		{
			if (e.ValueKind == JsonValueKind.Object)
			{
				Type type = AssetType(e, ft);
				if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type))
					return null;
				ScriptableObject so = ScriptableObject.Construct(type);
				Fill(so, e, ctx);
				ScriptableObject.Enable(so);
				return so;
			}
			string s = e.GetString();
			if (s.StartsWith("Resources:"))
				return Resources.Load(s.Substring("Resources:".Length), ft);
			if (s.StartsWith("Child:") && ctx != null)
			{
				string path = s.Substring("Child:".Length).Trim('/');
				Transform t = path.Length == 0 || path == "." ? ctx.root.m_Transform : ctx.root.m_Transform.Find(path);
				if ((object)t == null)
					return null;
				if (ft.IsAssignableFrom(typeof(GameObject)))
					return t.m_GameObject;
				return t.m_GameObject.GetComponent(ft);
			}
			Debug.LogWarning("Resources: cannot resolve reference " + s);
			return null;
		}
	}
}
