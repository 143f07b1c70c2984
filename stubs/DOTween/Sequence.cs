// Stand-in for DOTween's Sequence: tweens and callbacks placed on one timeline that plays as a single tween.
using System.Collections.Generic;

namespace DG.Tweening
{
	/// <summary>
	/// Orders items by start and stretches its duration to the latest end; stepping forward fires
	/// callbacks passed and moves overlapping nested tweens, stepping back moves them in reverse
	/// order without callbacks.
	/// </summary>
	public sealed class Sequence : Tween
	{
		sealed class Item
		{
			internal float start;
			internal Tween tween;
			internal TweenCallback callback;

			internal float End
			{
				get { return tween == null ? start : start + tween.delay + tween.TotalDuration(); }
			}
		}

		readonly List<Item> items = new List<Item>();
		float lastPosition = -1f;

		internal Sequence()
		{
			ease = Ease.Linear;
		}

		// A Sequence takes no more items once it has started or been killed; a killed or already nested tween is refused.
		internal bool CanAdd(Tween t)
		{
			if (!active || startupDone)
				return false;
			return t == null || (t.active && !t.isSequenced);
		}

		internal void Add(float at, Tween t, TweenCallback callback)
		{
			if (t != null)
			{
				t.isSequenced = true;
				t.delayComplete = false;
				if (t.loops < 0)
					t.loops = 1;
				TweenManager.Remove(t);
			}
			Item item = new Item();
			item.start = at;
			item.tween = t;
			item.callback = callback;
			int i = items.Count;
			while (i > 0 && items[i - 1].start > at)
				i--;
			items.Insert(i, item);
			if (item.End > duration)
				duration = item.End;
		}

		internal override void Startup()
		{
		}

		internal override void ApplyAt(int loop, float time)
		{
			MoveTo(duration <= 0f ? 0f : Progress(loop, time) * duration);
		}

		void MoveTo(float p)
		{
			float prev = lastPosition;
			lastPosition = p;
			if (p >= prev)
			{
				foreach (Item item in items.ToArray())
				{
					if (!active)
						return;
					if (item.callback != null)
					{
						if (item.start > prev && item.start <= p)
							item.callback();
					}
					else if (item.start <= p && item.End >= prev)
						MoveChild(item, p - item.start);
				}
			}
			else
			{
				for (int i = items.Count - 1; i >= 0 && active; i--)
				{
					Item item = items[i];
					if (item.tween != null && item.start <= prev && item.End >= p)
						MoveChild(item, p - item.start);
				}
			}
		}

		static void MoveChild(Item item, float local)
		{
			Tween t = item.tween;
			if (local < t.delay)
			{
				if (t.startupDone)
					t.GotoFull(0f);
				return;
			}
			t.StartIfNeeded();
			t.GotoFull(local - t.delay);
		}

		internal override void OnKilled()
		{
			foreach (Item item in items)
			{
				if (item.tween != null)
					item.tween.active = false;
			}
		}
	}
}
