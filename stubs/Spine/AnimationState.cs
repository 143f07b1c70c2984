// Stand-in for spine-csharp's AnimationState (3.x before 3.5), TrackEntry and AnimationStateData: tracks with queued entries, times and Start/End/Complete/Event.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class AnimationStateData
	{
		public SkeletonData SkeletonData { get; private set; }

		public AnimationStateData(SkeletonData skeletonData)
		{
			SkeletonData = skeletonData;
		}
	}

	public class TrackEntry
	{
		internal TrackEntry next;
		internal float lastTime = -1f, delay, timeScale = 1f;
		internal bool loop;
		public Animation animation;
		float time, endTime;

		public Animation Animation { get { return animation; } }
		public float Time { get { return time; } set { time = value; } }
		public float EndTime { get { return endTime; } set { endTime = value; } }

		internal TrackEntry(Animation animation, bool loop)
		{
			this.animation = animation;
			this.loop = loop;
			endTime = animation.duration;
		}
	}

	public class AnimationState
	{
		public delegate void StartEndDelegate(AnimationState state, int trackIndex);
		public delegate void EventDelegate(AnimationState state, int trackIndex, Spine.Event e);
		public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

		public event StartEndDelegate Start;
		public event StartEndDelegate End;
		public event EventDelegate Event;
		public event CompleteDelegate Complete;

		readonly List<TrackEntry> tracks = new List<TrackEntry>();

		public AnimationState(AnimationStateData data)
		{
			Data = data;
		}

		public AnimationStateData Data { get; private set; }

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			return SetAnimation(trackIndex, Find(animationName), loop);
		}

		// Drops whatever was queued on the track and starts the animation now.
		public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			TrackEntry current = Expand(trackIndex);
			if (current != null)
				current.next = null;
			TrackEntry entry = new TrackEntry(animation, loop);
			SetCurrent(trackIndex, entry);
			return entry;
		}

		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			return AddAnimation(trackIndex, Find(animationName), loop, delay);
		}

		// Queues the animation after the last one on the track: delay is counted from that one's start; 0 or less means
		// its end plus the delay.
		public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
		{
			TrackEntry entry = new TrackEntry(animation, loop);
			TrackEntry last = Expand(trackIndex);
			if (last == null)
			{
				SetCurrent(trackIndex, entry);
				return entry;
			}
			while (last.next != null)
				last = last.next;
			if (delay <= 0f)
				delay += last.EndTime;
			entry.delay = delay;
			last.next = entry;
			return entry;
		}

		public void ClearTracks()
		{
			for (int i = 0; i < tracks.Count; i++)
				ClearTrack(i);
			tracks.Clear();
		}

		public void ClearTrack(int trackIndex)
		{
			TrackEntry current = GetCurrent(trackIndex);
			if (current == null)
				return;
			if (End != null)
				End(this, trackIndex);
			if (tracks[trackIndex] == current)
				tracks[trackIndex] = null;
		}

		// Moves each track on by delta: a queued entry takes over once its delay has passed; a one-shot animation that
		// reached its end is cleared.
		public void Update(float delta)
		{
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry current = tracks[i];
				if (current == null)
					continue;
				current.Time += delta * current.timeScale;
				TrackEntry next = current.next;
				if (next != null)
				{
					next.Time = current.lastTime - next.delay;
					if (next.Time >= 0f)
						SetCurrent(i, next);
				}
				else if (!current.loop && current.lastTime >= current.EndTime)
				{
					ClearTrack(i);
				}
			}
		}

		// Raises the events keyed between each track's last time and its time, then Complete when an animation reached
		// its end (each loop).
		public void Apply(Skeleton skeleton)
		{
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry current = tracks[i];
				if (current == null)
					continue;
				float time = current.Time, lastTime = current.lastTime, endTime = current.EndTime;
				bool loop = current.loop;
				if (!loop && time > endTime)
					time = endTime;
				List<Spine.Event> fired = new List<Spine.Event>();
				CollectEvents(current.animation, lastTime, time, loop, fired);
				foreach (Spine.Event e in fired)
				{
					if (Event != null)
						Event(this, i, e);
				}
				bool completed = loop ? endTime > 0f && lastTime % endTime > time % endTime : lastTime < endTime && time >= endTime;
				if (completed && Complete != null)
					Complete(this, i, endTime > 0f ? (int)(current.Time / endTime) : 1);
				current.lastTime = current.Time;
			}
		}

		static void CollectEvents(Animation animation, float lastTime, float time, bool loop, List<Spine.Event> fired)
		{
			if (loop && animation.duration != 0f)
			{
				time %= animation.duration;
				if (lastTime > 0f)
					lastTime %= animation.duration;
			}
			if (lastTime > time)
			{
				Collect(animation, lastTime, float.MaxValue, fired);
				lastTime = -1f;
			}
			Collect(animation, lastTime, time, fired);
		}

		static void Collect(Animation animation, float after, float upTo, List<Spine.Event> fired)
		{
			foreach (Spine.Event e in animation.events)
			{
				if (e.Time > after && e.Time <= upTo)
					fired.Add(e);
			}
		}

		Animation Find(string animationName)
		{
			Animation animation = Data.SkeletonData.FindAnimation(animationName);
			if (animation == null)
				throw new ArgumentException("Animation not found: " + animationName, "animationName");
			return animation;
		}

		TrackEntry Expand(int index)
		{
			while (tracks.Count <= index)
				tracks.Add(null);
			return tracks[index];
		}

		// The old entry ends (still current while End runs), then the new one starts.
		void SetCurrent(int index, TrackEntry entry)
		{
			TrackEntry current = Expand(index);
			if (current != null && End != null)
				End(this, index);
			tracks[index] = entry;
			if (Start != null)
				Start(this, index);
		}
	}
}
