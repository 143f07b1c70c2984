// Stand-in for PlayMaker's action attributes (ActionCategory, Tooltip, RequiredField, UIHint, CompoundArray, Note): they only hold their values.
using System;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// Only these four categories exist in this stub, while PlayMaker's ActionCategory enum has
	/// many more, such as Animation, Camera and GameObject.
	/// </summary>
	public enum ActionCategory
	{
		Audio,
		Physics,
		Scene,
		StateMachine
	}

	/// <summary>
	/// Variable is the only hint in this stub, while PlayMaker's UIHint has many other values for
	/// how the editor shows a field.
	/// </summary>
	public enum UIHint
	{
		Variable
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActionCategoryAttribute : Attribute
	{
		readonly string category;

		public ActionCategoryAttribute(string category)
		{
			this.category = category;
		}

		public ActionCategoryAttribute(ActionCategory category)
		{
			this.category = category.ToString();
		}

		public string Category
		{
			get { return category; }
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class TooltipAttribute : Attribute
	{
		readonly string text;

		public TooltipAttribute(string text)
		{
			this.text = text;
		}

		public string Text
		{
			get { return text; }
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RequiredFieldAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class UIHintAttribute : Attribute
	{
		readonly UIHint hint;

		public UIHintAttribute(UIHint hint)
		{
			this.hint = hint;
		}

		public UIHint Hint
		{
			get { return hint; }
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class CompoundArrayAttribute : Attribute
	{
		readonly string name;
		readonly string firstArrayName;
		readonly string secondArrayName;

		public CompoundArrayAttribute(string name, string firstArrayName, string secondArrayName)
		{
			this.name = name;
			this.firstArrayName = firstArrayName;
			this.secondArrayName = secondArrayName;
		}

		public string Name
		{
			get { return name; }
		}

		public string FirstArrayName
		{
			get { return firstArrayName; }
		}

		public string SecondArrayName
		{
			get { return secondArrayName; }
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class NoteAttribute : Attribute
	{
		readonly string text;

		public NoteAttribute(string text)
		{
			this.text = text;
		}

		public string Text
		{
			get { return text; }
		}
	}
}
