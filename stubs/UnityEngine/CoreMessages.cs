// Stand-in for Unity's message dispatch: finds methods by name through reflection (any access level, inherited) and calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> s_Cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

		// Methods of that name with at most one parameter, most derived first.
		static MethodInfo[] Find(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			MethodInfo[] found;
			if (s_Cache.TryGetValue(key, out found))
				return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
						list.Add(m);
				}
			}
			found = list.ToArray();
			s_Cache[key] = found;
			return found;
		}

		static MethodInfo Pick(MethodInfo[] methods, object value, bool hasValue)
		{
			MethodInfo none = null;
			foreach (MethodInfo m in methods)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0)
				{
					if (none == null)
						none = m;
					continue;
				}
				if (hasValue && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
					return m;
			}
			return none;
		}

		static object Call(object target, MethodInfo m, object value)
		{
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { value });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		static void StartIfRoutine(object target, object result)
		{
			MonoBehaviour mb = target as MonoBehaviour;
			IEnumerator routine = result as IEnumerator;
			if ((object)mb != null && routine != null)
				mb.StartCoroutine(routine);
		}

		internal static bool Has(object target, string name)
		{
			return Find(target.GetType(), name).Length > 0;
		}

		internal static void CallLifecycle(object target, string name)
		{
			MethodInfo m = Pick(Find(target.GetType(), name), null, false);
			if (m != null && m.GetParameters().Length == 0)
				StartIfRoutine(target, Call(target, m, null));
		}

		internal static void CallLifecycle(object target, string name, object value)
		{
			MethodInfo m = Pick(Find(target.GetType(), name), value, true);
			if (m != null)
				StartIfRoutine(target, Call(target, m, value));
		}

		// Calls a method with no parameter by name (Invoke); false when there is none.
		internal static bool CallByName(object target, string name)
		{
			MethodInfo m = Pick(Find(target.GetType(), name), null, false);
			if (m == null || m.GetParameters().Length != 0)
				return false;
			Call(target, m, null);
			return true;
		}

		internal static bool Send(GameObject go, string name, object value, bool hasValue)
		{
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				// This loop skips only components that are not MonoBehaviours or are destroyed,
				// and never checks whether the GameObject is active. Unity does not send messages
				// to inactive objects.
				if (!(c is MonoBehaviour) || c.m_Destroyed)
					continue;
				MethodInfo m = Pick(Find(c.GetType(), name), value, hasValue);
				if (m == null)
					continue;
				received = true;
				StartIfRoutine(c, Call(c, m, value));
			}
			return received;
		}

		internal static IEnumerator CallForRoutine(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = Pick(Find(mb.GetType(), name), value, value != null);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
				return null;
			return Call(mb, m, value) as IEnumerator;
		}
	}
}
