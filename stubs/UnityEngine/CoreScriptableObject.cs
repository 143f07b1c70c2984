// Stand-in for Unity's ScriptableObject and TextAsset: data assets made in code or loaded through Resources.
using System;
using System.Text;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = Construct(type);
			if (so != null)
				Enable(so);
			return so;
		}

		public static ScriptableObject CreateInstance(string className)
		{
			return CreateInstance(Resources.FindType(className));
		}

		internal static ScriptableObject Construct(Type type)
		{
			if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
				return null;
			try
			{
				ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
				Cloner.FillEmpty(so);
				return so;
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		internal static void Enable(ScriptableObject so)
		{
			Messages.CallLifecycle(so, "Awake");
			Messages.CallLifecycle(so, "OnEnable");
		}
	}

	public class TextAsset : Object
	{
		string m_Text;
		byte[] m_Bytes;

		public TextAsset() : this("")
		{
		}

		public TextAsset(string text)
		{
			m_Text = text ?? "";
			m_Bytes = Encoding.UTF8.GetBytes(m_Text);
		}

		internal TextAsset(string name, byte[] bytes)
		{
			m_Name = name;
			m_Bytes = bytes;
			m_Text = Encoding.UTF8.GetString(bytes);
			if (m_Text.Length > 0 && m_Text[0] == '\uFEFF')
				m_Text = m_Text.Substring(1);
		}

		public string text
		{
			get { return m_Text; }
		}

		public byte[] bytes
		{
			get { return m_Bytes; }
		}

		public override string ToString()
		{
			return m_Text;
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}
}
