// Stand-in for DOTween's TweenerCore and value plug-ins: moves a value got and set through delegates from its start to its end.
using System;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();

	public delegate void DOSetter<in T>(T pNewValue);

	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
	{
		internal DOGetter<T1> getter;
		internal DOSetter<T1> setter;
		internal T2 startValue;
		internal T2 endValue;
		internal T2 changeValue;
		internal TPlugOptions plugOptions;
		internal ValuePlugin<T1, T2, TPlugOptions> plugin;

		internal TweenerCore(ValuePlugin<T1, T2, TPlugOptions> plugin, DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration)
		{
			this.plugin = plugin;
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = duration;
			TweenManager.Add(this);
		}

		internal override void Startup()
		{
			startValue = plugin.Capture(this, getter());
			plugin.SetChange(this);
			if (isSpeedBased && !isSequenced)
			{
				speed = duration;
				duration = speed > 0f ? plugin.Distance(this) / speed : 0f;
			}
		}

		internal override void ApplyAt(int loop, float time)
		{
			int increments = loopType == LoopType.Incremental ? loop : 0;
			setter(plugin.Evaluate(this, Progress(loop, time), increments));
		}

		internal override float Curve(float time)
		{
			return plugin.Curve(this, time);
		}

		/// <summary>
		/// DOTween refuses ChangeEndValue and ChangeValues on a tween nested in a Sequence and logs
		/// an error, but this stub has no such check and changes the values anyway.
		/// </summary>
		public override Tweener ChangeEndValue(object newEndValue, bool snapStartValue = false)
		{
			endValue = plugin.Convert(newEndValue);
			if (startupDone)
			{
				if (snapStartValue)
					startValue = plugin.Capture(this, getter());
				changeValue = plugin.Change(this);
			}
			Rewind();
			return this;
		}

		public override Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1f)
		{
			startValue = plugin.Convert(newStartValue);
			endValue = plugin.Convert(newEndValue);
			changeValue = plugin.Change(this);
			if (newDuration > 0f)
				duration = newDuration;
			startupDone = true;
			Rewind();
			return this;
		}
	}

	// The arithmetic of one kind of value.
	internal abstract class ValuePlugin<T1, T2, TO> where TO : struct
	{
		internal abstract T2 Capture(TweenerCore<T1, T2, TO> t, T1 value);
		internal abstract T2 Add(T2 a, T2 b);
		internal abstract T2 Sub(T2 a, T2 b);
		internal abstract float Distance(TweenerCore<T1, T2, TO> t);
		internal abstract T1 Evaluate(TweenerCore<T1, T2, TO> t, float progress, int increments);

		internal virtual T2 Change(TweenerCore<T1, T2, TO> t)
		{
			return Sub(t.endValue, t.startValue);
		}

		// At start-up: a relative end value is added to the start, then the change is worked out.
		internal void SetChange(TweenerCore<T1, T2, TO> t)
		{
			if (t.isRelative)
				t.endValue = Add(t.startValue, t.endValue);
			t.changeValue = Change(t);
		}

		/// <summary>
		/// An object of another type makes this cast throw InvalidCastException, while FloatPlugin
		/// and IntPlugin convert such an object instead. DOTween's ChangeEndValue checks the type
		/// first, logs a warning and returns the tween unchanged.
		/// </summary>
		internal virtual T2 Convert(object value)
		{
			return (T2)value;
		}

		internal virtual float Curve(TweenerCore<T1, T2, TO> t, float time)
		{
			return EaseCurves.Evaluate(t.ease, time, t.duration);
		}
	}

	internal sealed class FloatPlugin : ValuePlugin<float, float, FloatOptions>
	{
		internal static readonly FloatPlugin Instance = new FloatPlugin();

		internal override float Capture(TweenerCore<float, float, FloatOptions> t, float value) { return value; }
		internal override float Add(float a, float b) { return a + b; }
		internal override float Sub(float a, float b) { return a - b; }
		internal override float Distance(TweenerCore<float, float, FloatOptions> t) { return Math.Abs(t.changeValue); }

		internal override float Evaluate(TweenerCore<float, float, FloatOptions> t, float progress, int increments)
		{
			float v = t.startValue + t.changeValue * (progress + increments);
			return t.plugOptions.snapping ? (float)Math.Round(v) : v;
		}

		internal override float Convert(object value) { return System.Convert.ToSingle(value); }
	}

	internal sealed class IntPlugin : ValuePlugin<int, int, NoOptions>
	{
		internal static readonly IntPlugin Instance = new IntPlugin();

		internal override int Capture(TweenerCore<int, int, NoOptions> t, int value) { return value; }
		internal override int Add(int a, int b) { return a + b; }
		internal override int Sub(int a, int b) { return a - b; }
		internal override float Distance(TweenerCore<int, int, NoOptions> t) { return Math.Abs(t.changeValue); }

		internal override int Evaluate(TweenerCore<int, int, NoOptions> t, float progress, int increments)
		{
			return (int)Math.Round(t.startValue + t.changeValue * (double)(progress + increments));
		}

		internal override int Convert(object value) { return System.Convert.ToInt32(value); }
	}

	internal sealed class Vector2Plugin : ValuePlugin<Vector2, Vector2, VectorOptions>
	{
		internal static readonly Vector2Plugin Instance = new Vector2Plugin();

		internal override Vector2 Capture(TweenerCore<Vector2, Vector2, VectorOptions> t, Vector2 value) { return value; }
		internal override Vector2 Add(Vector2 a, Vector2 b) { return a + b; }
		internal override Vector2 Sub(Vector2 a, Vector2 b) { return a - b; }
		internal override float Distance(TweenerCore<Vector2, Vector2, VectorOptions> t) { return t.changeValue.magnitude; }

		internal override Vector2 Evaluate(TweenerCore<Vector2, Vector2, VectorOptions> t, float progress, int increments)
		{
			return t.startValue + t.changeValue * (progress + increments);
		}
	}

	internal sealed class Vector3Plugin : ValuePlugin<Vector3, Vector3, VectorOptions>
	{
		internal static readonly Vector3Plugin Instance = new Vector3Plugin();

		internal override Vector3 Capture(TweenerCore<Vector3, Vector3, VectorOptions> t, Vector3 value) { return value; }
		internal override Vector3 Add(Vector3 a, Vector3 b) { return a + b; }
		internal override Vector3 Sub(Vector3 a, Vector3 b) { return a - b; }

		internal override float Distance(TweenerCore<Vector3, Vector3, VectorOptions> t)
		{
			switch (t.plugOptions.axisConstraint)
			{
				case AxisConstraint.X: return Math.Abs(t.changeValue.x);
				case AxisConstraint.Y: return Math.Abs(t.changeValue.y);
				case AxisConstraint.Z: return Math.Abs(t.changeValue.z);
				default: return t.changeValue.magnitude;
			}
		}

		internal override Vector3 Evaluate(TweenerCore<Vector3, Vector3, VectorOptions> t, float progress, int increments)
		{
			Vector3 v = t.startValue + t.changeValue * (progress + increments);
			if (t.plugOptions.snapping)
				v = new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
			if (t.plugOptions.axisConstraint == AxisConstraint.None)
				return v;
			Vector3 current = t.getter();
			switch (t.plugOptions.axisConstraint)
			{
				case AxisConstraint.X: current.x = v.x; break;
				case AxisConstraint.Y: current.y = v.y; break;
				case AxisConstraint.Z: current.z = v.z; break;
			}
			return current;
		}
	}

	internal sealed class ColorPlugin : ValuePlugin<Color, Color, ColorOptions>
	{
		internal static readonly ColorPlugin Instance = new ColorPlugin();

		internal override Color Capture(TweenerCore<Color, Color, ColorOptions> t, Color value) { return value; }
		internal override Color Add(Color a, Color b) { return a + b; }
		internal override Color Sub(Color a, Color b) { return a - b; }
		internal override float Distance(TweenerCore<Color, Color, ColorOptions> t)
		{
			Color c = t.changeValue;
			return (float)Math.Sqrt(c.r * c.r + c.g * c.g + c.b * c.b + c.a * c.a);
		}

		internal override Color Evaluate(TweenerCore<Color, Color, ColorOptions> t, float progress, int increments)
		{
			Color v = t.startValue + t.changeValue * (progress + increments);
			if (!t.plugOptions.alphaOnly)
				return v;
			Color current = t.getter();
			current.a = v.a;
			return current;
		}
	}

	// Rotations: the end value is in euler angles; Fast takes the shortest way, the AxisAdd modes add the angles to the start rotation.
	internal sealed class QuaternionPlugin : ValuePlugin<Quaternion, Vector3, QuaternionOptions>
	{
		internal static readonly QuaternionPlugin Instance = new QuaternionPlugin();

		internal override Vector3 Capture(TweenerCore<Quaternion, Vector3, QuaternionOptions> t, Quaternion value)
		{
			t.plugOptions.startRotation = value;
			return value.eulerAngles;
		}

		internal override Vector3 Add(Vector3 a, Vector3 b) { return a + b; }
		internal override Vector3 Sub(Vector3 a, Vector3 b) { return a - b; }

		internal override Vector3 Change(TweenerCore<Quaternion, Vector3, QuaternionOptions> t)
		{
			switch (t.plugOptions.rotateMode)
			{
				case RotateMode.Fast:
					Vector3 d = t.endValue - t.startValue;
					return new Vector3(Wrap(d.x), Wrap(d.y), Wrap(d.z));
				case RotateMode.FastBeyond360:
					return t.endValue - t.startValue;
				default:
					return t.isRelative ? t.endValue - t.startValue : t.endValue;
			}
		}

		static float Wrap(float angle)
		{
			angle %= 360f;
			if (angle > 180f)
				angle -= 360f;
			else if (angle < -180f)
				angle += 360f;
			return angle;
		}

		internal override float Distance(TweenerCore<Quaternion, Vector3, QuaternionOptions> t) { return t.changeValue.magnitude; }

		internal override Quaternion Evaluate(TweenerCore<Quaternion, Vector3, QuaternionOptions> t, float progress, int increments)
		{
			float f = progress + increments;
			switch (t.plugOptions.rotateMode)
			{
				case RotateMode.LocalAxisAdd:
					return t.plugOptions.startRotation * Quaternion.Euler(t.changeValue * f);
				case RotateMode.WorldAxisAdd:
					return Quaternion.Euler(t.changeValue * f) * t.plugOptions.startRotation;
				default:
					return Quaternion.Euler(t.startValue + t.changeValue * f);
			}
		}
	}

	// Punch: the value swings out along the direction and back, smaller each time, and ends where it started.
	internal sealed class PunchPlugin : ValuePlugin<Vector3, Vector3[], Vector3ArrayOptions>
	{
		internal static readonly PunchPlugin Instance = new PunchPlugin();

		internal override Vector3[] Capture(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t, Vector3 value) { return new Vector3[] { value }; }
		internal override Vector3[] Add(Vector3[] a, Vector3[] b) { return b; }
		internal override Vector3[] Sub(Vector3[] a, Vector3[] b) { return a; }
		internal override float Distance(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t) { return t.endValue[0].magnitude; }

		internal override float Curve(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t, float time)
		{
			return t.duration <= 0f ? 1f : Mathf.Clamp01(time / t.duration);
		}

		/// <summary>
		/// DOTween builds a punch from a list of waypoints worked out from vibrato and elasticity,
		/// and tweens through them. This stub instead follows one sine with vibrato half-waves,
		/// scales its negative halves by elasticity and shrinks it by one minus the eased progress.
		/// With vibrato 2 at an eased progress of 0.25, it gives start plus the punch vector times
		/// 0.75.
		/// </summary>
		internal override Vector3 Evaluate(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t, float progress, int increments)
		{
			Vector3 start = t.startValue[0];
			if (progress >= 1f)
				return start;
			float eased = EaseCurves.Evaluate(t.ease, progress, 1f);
			int swings = Math.Max(1, t.plugOptions.vibrato);
			float wave = (float)Math.Sin(eased * Math.PI * swings);
			if (wave < 0f)
				wave *= t.plugOptions.elasticity;
			Vector3 v = start + t.endValue[0] * (wave * (1f - eased));
			if (t.plugOptions.snapping)
				v = new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
			return v;
		}
	}
}

namespace DG.Tweening.Plugins.Options
{
	public struct FloatOptions
	{
		internal bool snapping;
	}

	public struct NoOptions
	{
	}

	public struct VectorOptions
	{
		internal AxisConstraint axisConstraint;
		internal bool snapping;
	}

	public struct ColorOptions
	{
		internal bool alphaOnly;
	}

	public struct QuaternionOptions
	{
		internal RotateMode rotateMode;
		internal Quaternion startRotation;
	}

	public struct Vector3ArrayOptions
	{
		internal int vibrato;
		internal float elasticity;
		internal bool snapping;
	}
}
