// Stand-in for DOTween's enums: Ease (the standard curves), LoopType, RotateMode, UpdateType.
namespace DG.Tweening
{
	/// <summary>
	/// Tween options as enums; Ease lacks DOTween's Flash and internal members.
	/// </summary>
	public enum Ease
	{
		Unset,
		Linear,
		InSine,
		OutSine,
		InOutSine,
		InQuad,
		OutQuad,
		InOutQuad,
		InCubic,
		OutCubic,
		InOutCubic,
		InQuart,
		OutQuart,
		InOutQuart,
		InQuint,
		OutQuint,
		InOutQuint,
		InExpo,
		OutExpo,
		InOutExpo,
		InCirc,
		OutCirc,
		InOutCirc,
		InElastic,
		OutElastic,
		InOutElastic,
		InBack,
		OutBack,
		InOutBack,
		InBounce,
		OutBounce,
		InOutBounce
	}

	public enum LoopType
	{
		Restart,
		Yoyo,
		Incremental
	}

	public enum RotateMode
	{
		Fast,
		FastBeyond360,
		WorldAxisAdd,
		LocalAxisAdd
	}

	public enum UpdateType
	{
		Normal,
		Late,
		Fixed,
		Manual
	}

	internal enum AxisConstraint
	{
		None,
		X,
		Y,
		Z
	}
}
