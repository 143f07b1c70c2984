// Stand-in for spine-csharp's SkeletonData, Animation, Skin, BoneData, EventData and Event: bone, skin and animation names, durations and timed events of a skeleton.
using System.Collections.Generic;

namespace Spine
{
	public class SkeletonData
	{
		public List<BoneData> bones = new List<BoneData>();
		public List<Skin> skins = new List<Skin>();
		public List<Animation> animations = new List<Animation>();
		// Placeholder data (no skeleton file) answers any animation or skin name it is asked for.
		internal bool placeholder;

		public List<Skin> Skins { get { return skins; } }
		public List<Animation> Animations { get { return animations; } }

		/// <summary>
		/// A null name is compared like any other here and finds nothing, while spine-csharp throws
		/// ArgumentNullException for it.
		/// </summary>
		public Animation FindAnimation(string animationName)
		{
			foreach (Animation a in animations)
			{
				if (a.name == animationName)
					return a;
			}
			// Unlike spine-csharp, placeholder data never answers null: it makes a zero-length
			// animation and keeps it for later lookups.
			if (!placeholder)
				return null;
			Animation made = new Animation(animationName, 0f);
			animations.Add(made);
			return made;
		}

		public Skin FindSkin(string skinName)
		{
			foreach (Skin s in skins)
			{
				if (s.name == skinName)
					return s;
			}
			if (!placeholder)
				return null;
			Skin made = new Skin(skinName);
			skins.Add(made);
			return made;
		}
	}

	public class BoneData
	{
		public string name;
		public BoneData parent;

		public BoneData(string name, BoneData parent)
		{
			this.name = name;
			this.parent = parent;
		}
	}

	public class Skin
	{
		public string name;

		public string Name { get { return name; } }

		public Skin(string name)
		{
			this.name = name;
		}
	}

	public class Animation
	{
		public string name;
		public float duration;
		// Sorted by time.
		public List<Event> events = new List<Event>();

		public string Name { get { return name; } }
		public float Duration { get { return duration; } }

		public Animation(string name, float duration)
		{
			this.name = name;
			this.duration = duration;
		}
	}

	public class EventData
	{
		public string name;
		public string String;

		public string Name { get { return name; } }

		public EventData(string name)
		{
			this.name = name;
		}
	}

	public class Event
	{
		public EventData Data { get; private set; }
		public float Time { get; private set; }
		public string String;

		public Event(float time, EventData data)
		{
			Time = time;
			Data = data;
			String = data.String;
		}
	}
}
