// Stand-in for DOTween's static entry points (DOTween, DOVirtual) and its tween manager, ticked by Engine.frameUpdate.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>
	/// Holds the live tweens and, from the first Add on, advances each active one every engine
	/// frame by scaled or unscaled delta time, killing it when its Unity target is destroyed or its
	/// update throws.
	/// </summary>
	internal static class TweenManager
	{
		static readonly List<Tween> s_Tweens = new List<Tween>();
		static bool s_Hooked;

		internal static void Add(Tween t)
		{
			if (!s_Hooked)
			{
				s_Hooked = true;
				Engine.frameUpdate += Tick;
			}
			s_Tweens.Add(t);
		}

		internal static void Remove(Tween t)
		{
			s_Tweens.Remove(t);
		}

		internal static List<Tween> Find(object targetOrId)
		{
			return s_Tweens.FindAll(t => t.active && (targetOrId == null || t.Matches(targetOrId)));
		}

		static void Tick()
		{
			float dt = Time.deltaTime;
			float unscaled = Time.unscaledDeltaTime;
			foreach (Tween t in s_Tweens.ToArray())
			{
				if (!t.active)
					continue;
				UnityEngine.Object o = t.target as UnityEngine.Object;
				if ((object)o != null && !o)
				{
					// Safe mode: the target was destroyed.
					t.Kill(false);
					continue;
				}
				try
				{
					t.Update(t.isIndependentUpdate ? unscaled : dt);
				}
				catch (Exception e)
				{
					if (DOTween.useSafeMode)
						Debug.LogWarning("DOTween safe mode: a tween was killed after an error: " + e.Message);
					else
						Debug.LogException(e);
					t.Kill(false);
				}
			}
		}
	}

	public static class DOTween
	{
		public static bool useSafeMode = true;

		static int s_TweenersCapacity = 200;
		static int s_SequencesCapacity = 50;

		/// <summary>
		/// Empty in this stub; DOTween's Init sets up the engine and returns an object for chaining
		/// settings.
		/// </summary>
		public static void Init()
		{
		}

		/// <summary>
		/// Only stored here; DOTween sizes its tween pools with these.
		/// </summary>
		public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
		{
			s_TweenersCapacity = tweenersCapacity;
			s_SequencesCapacity = sequencesCapacity;
		}

		public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return new TweenerCore<float, float, FloatOptions>(FloatPlugin.Instance, getter, setter, endValue, duration);
		}

		public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
		{
			return new TweenerCore<int, int, NoOptions>(IntPlugin.Instance, getter, setter, endValue, duration);
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
		{
			return new TweenerCore<Vector2, Vector2, VectorOptions>(Vector2Plugin.Instance, getter, setter, endValue, duration);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			return new TweenerCore<Vector3, Vector3, VectorOptions>(Vector3Plugin.Instance, getter, setter, endValue, duration);
		}

		public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return new TweenerCore<Color, Color, ColorOptions>(ColorPlugin.Instance, getter, setter, endValue, duration);
		}

		public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			TweenerCore<Color, Color, ColorOptions> t = new TweenerCore<Color, Color, ColorOptions>(ColorPlugin.Instance, getter, setter, new Color(0f, 0f, 0f, endValue), duration);
			t.plugOptions.alphaOnly = true;
			return t;
		}

		public static TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> Punch(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 direction, float duration, int vibrato = 10, float elasticity = 1f)
		{
			TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t = new TweenerCore<Vector3, Vector3[], Vector3ArrayOptions>(PunchPlugin.Instance, getter, setter, new Vector3[] { direction }, duration);
			t.plugOptions.vibrato = vibrato;
			t.plugOptions.elasticity = Mathf.Clamp01(elasticity);
			return t;
		}

		public static Sequence Sequence()
		{
			Sequence s = new Sequence();
			TweenManager.Add(s);
			return s;
		}

		public static int Kill(object targetOrId, bool complete = false)
		{
			if (targetOrId == null)
				return 0;
			List<Tween> list = TweenManager.Find(targetOrId);
			foreach (Tween t in list)
				t.Kill(complete);
			return list.Count;
		}

		public static int KillAll(bool complete = false)
		{
			List<Tween> list = TweenManager.Find(null);
			foreach (Tween t in list)
				t.Kill(complete);
			return list.Count;
		}

		/// <summary>
		/// withCallbacks is ignored here; in DOTween it sets whether a Sequence's internal
		/// callbacks fire.
		/// </summary>
		public static int Complete(object targetOrId, bool withCallbacks = false)
		{
			if (targetOrId == null)
				return 0;
			List<Tween> list = TweenManager.Find(targetOrId);
			foreach (Tween t in list)
				t.Complete();
			return list.Count;
		}
	}

	public static class DOVirtual
	{
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			float v = 0f;
			return DOTween.To(() => v, x => v = x, 1f, delay).SetEase(Ease.Linear).SetUpdate(UpdateType.Normal, ignoreTimeScale).OnComplete(callback);
		}

		public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
		{
			float v = from;
			return DOTween.To(() => v, x =>
			{
				v = x;
				onVirtualUpdate(v);
			}, to, duration);
		}
	}
}
