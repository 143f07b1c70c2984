/*
 * Moves the object back and forth along X and Y relative to its starting position while it spins
 * endlessly about Z. For example, distanceX 2 oscillates x between start and start+2 every
 * duration seconds.
 */
using DG.Tweening;
using UnityEngine;

public class PegMove : MonoBehaviour
{
	public float duration;

	public float distanceX;

	public float distanceY;

	public float rotateDuration;

	public bool rotateClockwise;

	private void Start()
	{
		base.transform.DOMoveX(distanceX, duration).SetRelative(true).SetEase(Ease.InOutQuad)
			.SetLoops(-1, LoopType.Yoyo);
		base.transform.DOMoveY(distanceY, duration).SetRelative(true).SetEase(Ease.InOutQuad)
			.SetLoops(-1, LoopType.Yoyo);
		// A negative Z angle added in local space turns clockwise; each loop adds another full
		// turn over rotateDuration.
		if (rotateClockwise)
		{
			base.transform.DOLocalRotate(new Vector3(0f, 0f, -360f), rotateDuration, RotateMode.LocalAxisAdd).SetLoops(-1, LoopType.Restart);
		}
		else
		{
			base.transform.DOLocalRotate(new Vector3(0f, 0f, 360f), rotateDuration, RotateMode.LocalAxisAdd).SetLoops(-1, LoopType.Restart);
		}
	}
}
