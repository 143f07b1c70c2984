// Stand-in for DOTween's extension methods: tween settings and callbacks, Sequence building, Pause/Play, and the Transform/Component shortcuts.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>
	/// Fluent helpers that set a tween's options and callbacks, fill Sequences, pause or play
	/// tweens, and build Transform tweens whose target is that Transform, so DOKill and DOComplete
	/// on it find them. Each setter returns its tween for chaining and does nothing once the tween
	/// is killed; delay, loops, relative and speed-based settings also stop taking effect after
	/// startup.
	/// </summary>
	public static class TweenSettingsExtensions
	{
		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			if (t != null && t.active && !t.startupDone)
				t.delay = delay;
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			if (t != null && t.active)
				t.ease = ease;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			if (t != null && t.active && !t.startupDone)
				t.loops = loops == 0 ? 1 : (loops < 0 ? -1 : loops);
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			if (t != null && t.active && !t.startupDone)
				t.loopType = loopType;
			return t.SetLoops(loops);
		}

		public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
		{
			if (t != null && t.active && !t.startupDone)
				t.isRelative = isRelative;
			return t;
		}

		public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
		{
			// Speed-based applies to tweeners only, as in DOTween.
			if (t is Tweener && t.active && !t.startupDone)
				t.isSpeedBased = isSpeedBased;
			return t;
		}

		public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
		{
			if (t != null && t.active)
			{
				t.updateType = updateType;
				t.isIndependentUpdate = isIndependentUpdate;
			}
			return t;
		}

		public static T SetId<T>(this T t, object id) where T : Tween
		{
			if (t != null && t.active)
				t.id = id;
			return t;
		}

		public static T SetTarget<T>(this T t, object target) where T : Tween
		{
			if (t != null && t.active)
				t.target = target;
			return t;
		}

		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
				t.onStart = action;
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
				t.onUpdate = action;
			return t;
		}

		public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
				t.onStepComplete = action;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
				t.onComplete = action;
			return t;
		}

		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active)
				t.onKill = action;
			return t;
		}

		public static Sequence Append(this Sequence s, Tween t)
		{
			if (s != null && t != null && s.CanAdd(t))
				s.Add(s.duration, t, null);
			return s;
		}

		public static Sequence Insert(this Sequence s, float atPosition, Tween t)
		{
			if (s != null && t != null && s.CanAdd(t))
				s.Add(atPosition, t, null);
			return s;
		}

		public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
		{
			if (s != null && callback != null && s.CanAdd(null))
				s.Add(s.duration, null, callback);
			return s;
		}

		public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
		{
			if (s != null && callback != null && s.CanAdd(null))
				s.Add(atPosition, null, callback);
			return s;
		}
	}

	public static class TweenExtensions
	{
		// As DOTween's, a null tween is ignored.
		public static void Kill(this Tween t, bool complete = false)
		{
			if (t != null)
				t.KillTween(complete);
		}

		// False once the tween is killed; a completed tween stays active until then.
		public static bool IsActive(this Tween t)
		{
			return t != null && t.active;
		}

		public static T Pause<T>(this T t) where T : Tween
		{
			if (t != null && t.active && !t.isSequenced)
				t.isPlaying = false;
			return t;
		}

		public static T Play<T>(this T t) where T : Tween
		{
			if (t != null && t.active && !t.isSequenced && !t.isComplete)
				t.isPlaying = true;
			return t;
		}
	}

	public static class ShortcutExtensions
	{
		static TweenerCore<Vector3, Vector3, VectorOptions> Vector(Component target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, bool snapping, AxisConstraint axis)
		{
			TweenerCore<Vector3, Vector3, VectorOptions> t = DOTween.To(getter, setter, endValue, duration);
			t.plugOptions.snapping = snapping;
			t.plugOptions.axisConstraint = axis;
			return t.SetTarget(target);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector(target, () => target.position, x => target.position = x, endValue, duration, snapping, AxisConstraint.None);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector(target, () => target.position, x => target.position = x, new Vector3(endValue, 0f, 0f), duration, snapping, AxisConstraint.X);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector(target, () => target.position, x => target.position = x, new Vector3(0f, endValue, 0f), duration, snapping, AxisConstraint.Y);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, snapping, AxisConstraint.None);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector(target, () => target.localPosition, x => target.localPosition = x, new Vector3(endValue, 0f, 0f), duration, snapping, AxisConstraint.X);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Vector(target, () => target.localPosition, x => target.localPosition = x, new Vector3(0f, endValue, 0f), duration, snapping, AxisConstraint.Y);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return Vector(target, () => target.localScale, x => target.localScale = x, endValue, duration, false, AxisConstraint.None);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration)
		{
			return Vector(target, () => target.localScale, x => target.localScale = x, new Vector3(endValue, 0f, 0f), duration, false, AxisConstraint.X);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration)
		{
			return Vector(target, () => target.localScale, x => target.localScale = x, new Vector3(0f, endValue, 0f), duration, false, AxisConstraint.Y);
		}

		public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			TweenerCore<Quaternion, Vector3, QuaternionOptions> t = new TweenerCore<Quaternion, Vector3, QuaternionOptions>(QuaternionPlugin.Instance, () => target.rotation, x => target.rotation = x, endValue, duration);
			t.plugOptions.rotateMode = mode;
			return t.SetTarget(target);
		}

		public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			TweenerCore<Quaternion, Vector3, QuaternionOptions> t = new TweenerCore<Quaternion, Vector3, QuaternionOptions>(QuaternionPlugin.Instance, () => target.localRotation, x => target.localRotation = x, endValue, duration);
			t.plugOptions.rotateMode = mode;
			return t.SetTarget(target);
		}

		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			return DOTween.Punch(() => target.localScale, x => target.localScale = x, punch, duration, vibrato, elasticity).SetTarget(target);
		}

		public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
		{
			TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t = DOTween.Punch(() => target.localPosition, x => target.localPosition = x, punch, duration, vibrato, elasticity);
			t.plugOptions.snapping = snapping;
			return t.SetTarget(target);
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}

		public static int DOComplete(this Component target, bool withCallbacks = false)
		{
			return DOTween.Complete(target, withCallbacks);
		}
	}
}
