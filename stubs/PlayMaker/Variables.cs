// Stand-in for PlayMaker's variables: NamedVariable and its typed kinds, FsmVariables (an FSM's or the global named variables), FsmEvent and FsmOwnerDefault.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	// A value an action reads or writes; with a Name it stands for the FSM variable of that name, UseVariable with no Name is "None".
	public abstract class NamedVariable
	{
		public string Name { get; set; }

		public bool UseVariable { get; set; }

		protected NamedVariable()
		{
		}

		protected NamedVariable(string name)
		{
			Name = name;
			UseVariable = !string.IsNullOrEmpty(name);
		}

		protected NamedVariable(NamedVariable source)
		{
			if (source != null)
			{
				Name = source.Name;
				UseVariable = source.UseVariable;
			}
		}

		public bool IsNone
		{
			get { return UseVariable && string.IsNullOrEmpty(Name); }
		}

		public bool UsesVariable
		{
			get { return !string.IsNullOrEmpty(Name); }
		}

		internal NamedVariable Clone()
		{
			return (NamedVariable)MemberwiseClone();
		}
	}

	public class FsmFloat : NamedVariable
	{
		public float Value { get; set; }

		public FsmFloat()
		{
		}

		public FsmFloat(string name) : base(name)
		{
		}

		public FsmFloat(FsmFloat source) : base(source)
		{
			if (source != null)
				Value = source.Value;
		}

		public static implicit operator FsmFloat(float value)
		{
			FsmFloat v = new FsmFloat();
			v.Value = value;
			return v;
		}
	}

	public class FsmInt : NamedVariable
	{
		public int Value { get; set; }

		public FsmInt()
		{
		}

		public FsmInt(string name) : base(name)
		{
		}

		public FsmInt(FsmInt source) : base(source)
		{
			if (source != null)
				Value = source.Value;
		}

		public static implicit operator FsmInt(int value)
		{
			FsmInt v = new FsmInt();
			v.Value = value;
			return v;
		}
	}

	public class FsmBool : NamedVariable
	{
		public bool Value { get; set; }

		public FsmBool()
		{
		}

		public FsmBool(string name) : base(name)
		{
		}

		public FsmBool(FsmBool source) : base(source)
		{
			if (source != null)
				Value = source.Value;
		}

		public static implicit operator FsmBool(bool value)
		{
			FsmBool v = new FsmBool();
			v.Value = value;
			return v;
		}
	}

	public class FsmString : NamedVariable
	{
		[SerializeField]
		string value = string.Empty;

		public string Value
		{
			get { return value ?? string.Empty; }
			set { this.value = value; }
		}

		public FsmString()
		{
		}

		public FsmString(string name) : base(name)
		{
		}

		public FsmString(FsmString source) : base(source)
		{
			if (source != null)
				Value = source.Value;
		}

		public static implicit operator FsmString(string value)
		{
			FsmString v = new FsmString();
			v.Value = value;
			return v;
		}
	}

	public class FsmVector3 : NamedVariable
	{
		public Vector3 Value { get; set; }

		public FsmVector3()
		{
		}

		public FsmVector3(string name) : base(name)
		{
		}

		public FsmVector3(FsmVector3 source) : base(source)
		{
			if (source != null)
				Value = source.Value;
		}

		public static implicit operator FsmVector3(Vector3 value)
		{
			FsmVector3 v = new FsmVector3();
			v.Value = value;
			return v;
		}
	}

	public class FsmColor : NamedVariable
	{
		public Color Value { get; set; }

		public FsmColor()
		{
		}

		public FsmColor(string name) : base(name)
		{
		}

		public FsmColor(FsmColor source) : base(source)
		{
			if (source != null)
				Value = source.Value;
		}

		public static implicit operator FsmColor(Color value)
		{
			FsmColor v = new FsmColor();
			v.Value = value;
			return v;
		}
	}

	public class FsmGameObject : NamedVariable
	{
		public GameObject Value { get; set; }

		public FsmGameObject()
		{
		}

		public FsmGameObject(string name) : base(name)
		{
		}

		public FsmGameObject(FsmGameObject source) : base(source)
		{
			if (source != null)
				Value = source.Value;
		}

		public static implicit operator FsmGameObject(GameObject value)
		{
			FsmGameObject v = new FsmGameObject();
			v.Value = value;
			return v;
		}
	}

	/// <summary>
	/// This stub holds only seven variable kinds; PlayMaker also has others, such as FsmVector2,
	/// FsmQuaternion, FsmRect and FsmObject, that cannot be declared or found here.
	/// </summary>
	public class FsmVariables
	{
		public FsmFloat[] FloatVariables { get; set; } = new FsmFloat[0];
		public FsmInt[] IntVariables { get; set; } = new FsmInt[0];
		public FsmBool[] BoolVariables { get; set; } = new FsmBool[0];
		public FsmString[] StringVariables { get; set; } = new FsmString[0];
		public FsmVector3[] Vector3Variables { get; set; } = new FsmVector3[0];
		public FsmColor[] ColorVariables { get; set; } = new FsmColor[0];
		public FsmGameObject[] GameObjectVariables { get; set; } = new FsmGameObject[0];

		public static FsmVariables GlobalVariables
		{
			get { return PlayMakerGlobals.Instance.Variables; }
		}

		public FsmBool FindFsmBool(string name)
		{
			return (FsmBool)Find(typeof(FsmBool), name);
		}

		public FsmString FindFsmString(string name)
		{
			return (FsmString)Find(typeof(FsmString), name);
		}

		public FsmGameObject FindFsmGameObject(string name)
		{
			return (FsmGameObject)Find(typeof(FsmGameObject), name);
		}

		IEnumerable<NamedVariable[]> Lists()
		{
			yield return FloatVariables;
			yield return IntVariables;
			yield return BoolVariables;
			yield return StringVariables;
			yield return Vector3Variables;
			yield return ColorVariables;
			yield return GameObjectVariables;
		}

		// The variable of this kind and name, or null.
		internal NamedVariable Find(Type kind, string name)
		{
			foreach (NamedVariable[] list in Lists())
			{
				if (list == null || list.GetType().GetElementType() != kind)
					continue;
				foreach (NamedVariable v in list)
				{
					if (v != null && v.Name == name)
						return v;
				}
			}
			return null;
		}

		internal FsmVariables Copy()
		{
			FsmVariables c = new FsmVariables();
			c.FloatVariables = CopyList(FloatVariables);
			c.IntVariables = CopyList(IntVariables);
			c.BoolVariables = CopyList(BoolVariables);
			c.StringVariables = CopyList(StringVariables);
			c.Vector3Variables = CopyList(Vector3Variables);
			c.ColorVariables = CopyList(ColorVariables);
			c.GameObjectVariables = CopyList(GameObjectVariables);
			return c;
		}

		static T[] CopyList<T>(T[] list) where T : NamedVariable
		{
			if (list == null)
				return new T[0];
			T[] c = new T[list.Length];
			for (int i = 0; i < list.Length; i++)
				c[i] = list[i] == null ? null : (T)list[i].Clone();
			return c;
		}
	}

	public class FsmEvent
	{
		public string Name { get; set; }

		public FsmEvent()
		{
		}

		public FsmEvent(string name)
		{
			Name = name;
		}
	}

	public enum OwnerDefaultOption
	{
		UseOwner,
		SpecifyGameObject
	}

	public class FsmOwnerDefault
	{
		public OwnerDefaultOption OwnerOption { get; set; }

		public FsmGameObject GameObject { get; set; } = new FsmGameObject();
	}
}
