// Stand-in for Unity's Instantiate: copies an object tree and its components' serialized fields, remapping references inside the copy.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		sealed class RefComparer : IEqualityComparer<Object>
		{
			public bool Equals(Object a, Object b)
			{
				return ReferenceEquals(a, b);
			}

			public int GetHashCode(Object o)
			{
				return RuntimeHelpers.GetHashCode(o);
			}
		}

		internal static Object Instantiate(Object original, Transform parent, bool hasPose, Vector3 position, Quaternion rotation, bool worldStays)
		{
			if (!Object.IsAlive(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			Component srcComp = original as Component;
			if ((object)srcComp != null)
				srcGo = srcComp.m_GameObject;
			if ((object)srcGo == null)
			{
				// Any object that is not a GameObject or Component is copied member by member, so
				// its reference-type fields such as lists and arrays stay shared with the
				// original. Unity instead clones the serialized data of such an object.
				Object copy = (Object)original.ShallowCopy();
				copy.m_Id = Object.NewId();
				copy.m_Name = original.m_Name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(new RefComparer());
			List<GameObject> created = new List<GameObject>();
			GameObject root = CloneTree(srcGo, null, map, created);
			root.m_Name = srcGo.m_Name + "(Clone)";
			foreach (KeyValuePair<Object, Object> p in new List<KeyValuePair<Object, Object>>(map))
			{
				if (p.Key is Component && !(p.Key is Transform))
					CopyFields(p.Key, p.Value, map, 0);
			}
			Transform t = root.m_Transform;
			if ((object)parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			if (hasPose)
			{
				t.position = position;
				t.rotation = rotation;
			}
			else if ((object)parent == null || worldStays)
			{
				// With a parent and worldStays, only the world position and rotation are restored
				// and the local scale is copied unchanged. Unity also adjusts the local scale so
				// that the world scale stays the same.
				t.position = srcGo.m_Transform.position;
				t.rotation = srcGo.m_Transform.rotation;
			}
			foreach (GameObject go in created)
			{
				if (go.m_Destroyed || !go.activeInHierarchy)
					continue;
				foreach (Component c in go.m_Components.ToArray())
				{
					if (!go.m_Destroyed && go.activeInHierarchy)
						Engine.Activate(c);
				}
			}
			if ((object)srcComp != null)
				return map[srcComp];
			return root;
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<GameObject> created)
		{
			GameObject go = new GameObject(src.m_Name, false);
			created.Add(go);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			map[src] = go;
			Transform st = src.m_Transform;
			Transform t = go.m_Transform;
			map[st] = t;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			if ((object)parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed)
					continue;
				Component cc = Engine.CreateComponent(go, c.GetType());
				Behaviour b = c as Behaviour;
				if ((object)b != null)
					((Behaviour)cc).m_Enabled = b.m_Enabled;
				map[c] = cc;
			}
			foreach (Transform child in st.m_Children)
				CloneTree(child.m_GameObject, t, map, created);
			return go;
		}

		internal static bool IsStub(Type t)
		{
			return t.Assembly == typeof(Object).Assembly;
		}

		static bool IsCoreType(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform);
		}

		// The fields that Unity's serializer would keep: public or [SerializeField], not [NonSerialized], not readonly; for stand-in types also public auto-properties.
		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(object) && !IsCoreType(t); t = t.BaseType)
			{
				bool stub = IsStub(t);
				foreach (FieldInfo f in t.GetFields(Flags))
				{
					if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly || f.IsLiteral)
						continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false) && !(stub && IsPublicAutoProperty(t, f)))
						continue;
					if (!IsSerializable(f.FieldType, stub))
						continue;
					yield return f;
				}
			}
		}

		static bool IsPublicAutoProperty(Type t, FieldInfo f)
		{
			if (!f.Name.StartsWith("<") || !f.Name.EndsWith(">k__BackingField"))
				return false;
			PropertyInfo p = t.GetProperty(f.Name.Substring(1, f.Name.IndexOf('>') - 1), Flags);
			return p != null && p.GetGetMethod() != null;
		}

		internal static bool IsSerializable(Type ft, bool stub)
		{
			// Any struct passes this check, while Unity serializes a custom struct only when it
			// has [Serializable].
			if (ft.IsPrimitive || ft.IsEnum || ft == typeof(string) || ft.IsValueType)
				return true;
			if (typeof(Object).IsAssignableFrom(ft))
				return true;
			if (typeof(Delegate).IsAssignableFrom(ft) || ft.IsInterface || ft == typeof(object) || ft.IsPointer)
				return false;
			if (ft.IsArray)
				return ft.GetArrayRank() == 1 && IsSerializable(ft.GetElementType(), stub);
			// A List of arrays or of Lists also passes this check, though Unity does not serialize
			// nested lists or arrays.
			if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializable(ft.GetGenericArguments()[0], stub);
			if (typeof(IEnumerable).IsAssignableFrom(ft))
				return false;
			return !ft.IsAbstract && ((ft.Attributes & TypeAttributes.Serializable) != 0 || IsStub(ft));
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(src.GetType()))
				f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsValueType)
				return v;
			Object o = v as Object;
			if ((object)o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			if (depth > 7)
				return null;
			Array array = v as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			Type type = v.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)v)
					list.Add(CopyValue(item, map, depth + 1));
				return list;
			}
			if (!IsSerializable(type, IsStub(type)))
				return v;
			// The copy takes the value's runtime type, so a subclass instance stays a subclass.
			// Unity's serializer, without [SerializeReference], rebuilds it as the field's
			// declared type.
			object obj = NewInstance(type);
			CopyFields(v, obj, map, depth + 1);
			return obj;
		}

		// As Unity's serializer leaves them: a null array, List<> or [Serializable] class field gets an empty one, down to depth 7.
		internal static void FillEmpty(object obj, int depth = 0)
		{
			foreach (FieldInfo f in SerializedFields(obj.GetType()))
			{
				Type ft = f.FieldType;
				if (f.GetValue(obj) != null || ft.IsValueType || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft))
					continue;
				if (ft.IsArray)
					f.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
					f.SetValue(obj, Activator.CreateInstance(ft));
				else if (depth < 7 && !ft.IsAbstract && (ft.Attributes & TypeAttributes.Serializable) != 0)
				{
					object value = NewInstance(ft);
					FillEmpty(value, depth + 1);
					f.SetValue(obj, value);
				}
			}
		}

		internal static object NewInstance(Type type)
		{
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(type, true);
			return RuntimeHelpers.GetUninitializedObject(type);
		}
	}
}
