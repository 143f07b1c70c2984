// Stand-in for DOTween's Tween and Tweener: a timeline with delay, loops, ease and callbacks, moved by the engine's frames; control and queries (Kill, Complete, Goto, IsPlaying, WaitForCompletion...).
using System;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public delegate void TweenCallback<in T>(T value);

	public abstract class Tween
	{
		public object id;

		internal object target;
		internal float duration;
		internal int loops = 1;
		internal LoopType loopType;
		internal float delay;
		internal Ease ease;
		internal bool isRelative;
		internal bool isSpeedBased;
		internal bool autoKill = true;
		internal UpdateType updateType;
		internal bool isIndependentUpdate;
		internal TweenCallback onStart;
		internal TweenCallback onUpdate;
		internal TweenCallback onStepComplete;
		internal TweenCallback onComplete;
		internal TweenCallback onKill;

		internal bool active = true;
		internal bool isPlaying = true;
		internal bool isSequenced;
		internal bool startupDone;
		internal bool playedOnce;
		internal bool delayComplete;
		internal float elapsedDelay;
		internal float fullPosition;
		internal int completedLoops;
		internal bool isComplete;

		internal float TotalDuration()
		{
			if (duration <= 0f)
				return 0f;
			return loops < 0 ? float.PositiveInfinity : duration * loops;
		}

		internal abstract void Startup();

		// Sets the values for the given loop and time inside it (0..duration).
		internal abstract void ApplyAt(int loop, float time);

		// One frame for a tween that is not inside a sequence.
		internal void Update(float dt)
		{
			if (!active || !isPlaying || isComplete)
				return;
			if (!delayComplete)
			{
				elapsedDelay += dt;
				if (elapsedDelay < delay)
					return;
				dt = elapsedDelay - delay;
				elapsedDelay = delay;
				delayComplete = true;
			}
			if (!StartIfNeeded())
				return;
			GotoFull(fullPosition + dt);
			if (active && isComplete && autoKill)
				KillTween(false);
		}

		// Captures the start values and raises OnStart the first time; false if the tween was killed meanwhile.
		internal bool StartIfNeeded()
		{
			if (!startupDone)
			{
				startupDone = true;
				Startup();
			}
			if (!playedOnce)
			{
				playedOnce = true;
				if (onStart != null)
					onStart();
			}
			return active;
		}

		// Moves to a position on the whole timeline (loops included, delay excluded), raising the callbacks it passes.
		internal void GotoFull(float to)
		{
			if (loops == 0)
				loops = 1;
			float total = TotalDuration();
			bool wasComplete = isComplete;
			if (to < 0f)
				to = 0f;
			bool complete = to >= total;
			int newLoops;
			int loop;
			float time;
			if (complete)
			{
				to = total;
				newLoops = loops < 0 ? completedLoops : loops;
				loop = Math.Max(0, newLoops - 1);
				time = duration;
			}
			else
			{
				newLoops = (int)(to / duration);
				loop = newLoops;
				time = to - newLoops * duration;
			}
			int oldLoops = completedLoops;
			fullPosition = to;
			completedLoops = newLoops;
			isComplete = complete;
			for (int i = oldLoops; i < newLoops && i < loop; i++)
				ApplyAt(i, duration);
			ApplyAt(loop, time);
			if (onUpdate != null && active)
				onUpdate();
			for (int i = oldLoops; i < newLoops && active; i++)
			{
				if (onStepComplete != null)
					onStepComplete();
			}
			if (complete && !wasComplete && active)
			{
				isPlaying = false;
				if (onComplete != null)
					onComplete();
			}
		}

		// Value progress for a loop: eased, mirrored on the backward loops of a yoyo.
		internal float Progress(int loop, float time)
		{
			bool backwards = loopType == LoopType.Yoyo && loop % 2 == 1;
			if (backwards)
				time = duration - time;
			return duration <= 0f ? (backwards ? 0f : 1f) : Curve(time);
		}

		internal virtual float Curve(float time)
		{
			return EaseCurves.Evaluate(ease, time, duration);
		}

		internal void KillTween(bool complete)
		{
			if (!active || isSequenced)
				return;
			if (complete)
			{
				Complete();
				if (!active)
					return;
			}
			active = false;
			TweenManager.Remove(this);
			OnKilled();
			if (onKill != null)
				onKill();
		}

		internal virtual void OnKilled()
		{
		}

		public void Complete()
		{
			if (!active || isSequenced || loops < 0)
				return;
			delayComplete = true;
			if (!StartIfNeeded())
				return;
			GotoFull(TotalDuration());
			if (active && autoKill)
				KillTween(false);
		}

		public void Goto(float to, bool andPlay = false)
		{
			if (!active || isSequenced)
				return;
			delayComplete = true;
			if (!StartIfNeeded())
				return;
			isPlaying = andPlay;
			isComplete = false;
			GotoFull(to);
			if (active && isComplete && autoKill)
				KillTween(false);
		}

		public float Duration(bool includeLoops = true)
		{
			if (this is Tweener && isSpeedBased && !startupDone && !isSequenced)
			{
				// A speed-based tween knows its length once its start value is known: read it now.
				startupDone = true;
				Startup();
			}
			return includeLoops ? TotalDuration() : duration;
		}

		public float Elapsed(bool includeLoops = true)
		{
			if (includeLoops || duration <= 0f)
				return fullPosition;
			return isComplete ? duration : fullPosition - completedLoops * duration;
		}

		public int CompletedLoops()
		{
			return completedLoops;
		}

		public bool IsPlaying()
		{
			return active && isPlaying && !isComplete;
		}

		public bool IsComplete()
		{
			return isComplete;
		}

		public YieldInstruction WaitForCompletion()
		{
			return new Completion(this);
		}

		// Done when the tween has completed or been killed.
		sealed class Completion : AsyncOperation
		{
			readonly Tween tween;

			internal Completion(Tween tween)
			{
				this.tween = tween;
			}

			public override bool isDone
			{
				get { return !tween.active || tween.isComplete; }
			}
		}

		internal bool Matches(object targetOrId)
		{
			return Same(id, targetOrId) || Same(target, targetOrId);
		}

		static bool Same(object a, object b)
		{
			if (a == null || b == null)
				return false;
			if (ReferenceEquals(a, b))
				return true;
			return (a is string || a.GetType().IsValueType) && a.Equals(b);
		}
	}

	public abstract class Tweener : Tween
	{
		internal float speed;

		internal Tweener()
		{
			ease = Ease.OutQuad;
		}

		public abstract Tweener ChangeEndValue(object newEndValue, bool snapStartValue = false);

		public abstract Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1f);

		internal void Rewind()
		{
			fullPosition = 0f;
			completedLoops = 0;
			isComplete = false;
		}
	}
}
