// Stand-in for DOTween's ease functions: the standard curves, from normalised time to progress.
using System;

namespace DG.Tweening
{
	/// <summary>
	/// Maps a tween's elapsed time to eased progress: time is divided by duration, clamped to 0..1,
	/// then run through the curve the Ease value picks.
	/// </summary>
	internal static class EaseCurves
	{
		/// <summary>
		/// The back overshoot and the elastic periods below are fixed in this stub; DOTween takes
		/// them per tween from the overshoot and period given to SetEase.
		/// </summary>
		const float Overshoot = 1.70158f;
		const double HalfPi = Math.PI / 2;

		internal static float Evaluate(Ease ease, float time, float duration)
		{
			if (duration <= 0f)
				return 1f;
			double t = time / duration;
			if (t <= 0)
				t = 0;
			if (t >= 1)
				t = 1;
			return (float)Curve(ease, t);
		}

		static double Curve(Ease ease, double t)
		{
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InSine: return 1 - Math.Cos(t * HalfPi);
				case Ease.OutSine: return Math.Sin(t * HalfPi);
				case Ease.InOutSine: return -(Math.Cos(Math.PI * t) - 1) / 2;
				case Ease.InQuad: return t * t;
				case Ease.OutQuad: return 1 - (1 - t) * (1 - t);
				case Ease.InOutQuad: return InOut(t, 2);
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: return 1 - Math.Pow(1 - t, 3);
				case Ease.InOutCubic: return InOut(t, 3);
				case Ease.InQuart: return Math.Pow(t, 4);
				case Ease.OutQuart: return 1 - Math.Pow(1 - t, 4);
				case Ease.InOutQuart: return InOut(t, 4);
				case Ease.InQuint: return Math.Pow(t, 5);
				case Ease.OutQuint: return 1 - Math.Pow(1 - t, 5);
				case Ease.InOutQuint: return InOut(t, 5);
				case Ease.InExpo: return t == 0 ? 0 : Math.Pow(2, 10 * (t - 1));
				case Ease.OutExpo: return t == 1 ? 1 : 1 - Math.Pow(2, -10 * t);
				case Ease.InOutExpo:
					if (t == 0 || t == 1)
						return t;
					return t < 0.5 ? Math.Pow(2, 20 * t - 10) / 2 : (2 - Math.Pow(2, -20 * t + 10)) / 2;
				case Ease.InCirc: return 1 - Math.Sqrt(1 - t * t);
				case Ease.OutCirc: return Math.Sqrt(1 - (t - 1) * (t - 1));
				case Ease.InOutCirc:
					return t < 0.5 ? (1 - Math.Sqrt(1 - 4 * t * t)) / 2 : (Math.Sqrt(1 - Math.Pow(-2 * t + 2, 2)) + 1) / 2;
				case Ease.InElastic: return InElastic(t, 0.3);
				case Ease.OutElastic: return 1 - InElastic(1 - t, 0.3);
				case Ease.InOutElastic:
					return t < 0.5 ? InElastic(2 * t, 0.45) / 2 : 1 - InElastic(2 - 2 * t, 0.45) / 2;
				case Ease.InBack: return t * t * ((Overshoot + 1) * t - Overshoot);
				case Ease.OutBack: return 1 - InBack(1 - t, Overshoot);
				case Ease.InOutBack:
					return t < 0.5 ? InBack(2 * t, Overshoot * 1.525) / 2 : 1 - InBack(2 - 2 * t, Overshoot * 1.525) / 2;
				case Ease.InBounce: return 1 - OutBounce(1 - t);
				case Ease.OutBounce: return OutBounce(t);
				case Ease.InOutBounce: return t < 0.5 ? (1 - OutBounce(1 - 2 * t)) / 2 : (1 + OutBounce(2 * t - 1)) / 2;
				default: return 1 - (1 - t) * (1 - t);
			}
		}

		static double InOut(double t, int power)
		{
			return t < 0.5 ? Math.Pow(2 * t, power) / 2 : 1 - Math.Pow(2 - 2 * t, power) / 2;
		}

		static double InBack(double t, double s)
		{
			return t * t * ((s + 1) * t - s);
		}

		// Exponentially growing sine wave with the given period (in normalised time), amplitude 1.
		static double InElastic(double t, double period)
		{
			if (t == 0 || t == 1)
				return t;
			double s = period / 4;
			return -Math.Pow(2, 10 * (t - 1)) * Math.Sin((t - 1 - s) * (2 * Math.PI) / period);
		}

		static double OutBounce(double t)
		{
			const double n = 7.5625, d = 2.75;
			if (t < 1 / d)
				return n * t * t;
			if (t < 2 / d)
			{
				t -= 1.5 / d;
				return n * t * t + 0.75;
			}
			if (t < 2.5 / d)
			{
				t -= 2.25 / d;
				return n * t * t + 0.9375;
			}
			t -= 2.625 / d;
			return n * t * t + 0.984375;
		}
	}
}
