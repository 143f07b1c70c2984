/*
 * Plays a short squash-and-stretch scale animation on a target transform when it is pressed or
 * released. The animation is built as a DOTween sequence relative to a remembered rest scale.
 */
using DG.Tweening;
using UnityEngine;

public class BloopOnPress : MonoBehaviour
{
	public BloopOnPress()
	{
	}

	private void Start()
	{
		if (this.target == null)
		{
			this.target = base.transform;
		}
		// A zero start scale counts as unset, so it is taken from the target's current scale.
		if (this.startScale == Vector3.zero)
		{
			this.startScale = this.target.localScale;
		}
	}

	protected virtual void OnPress(bool isDown)
	{
		if (base.enabled)
		{
			// Completing any tween whose id is the target ends the previous bloop. Tagging the new
			// sequence with that same id lets the next press do the same.
			DOTween.Complete(this.target, false);
			this.sequence = DOTween.Sequence();
			this.sequence.id = this.target;
			if (isDown)
			{
				// Press: grows to 1.2x over 0.2s, dips to 0.98x, overshoots to 1.02x, then settles
				// at rest, about 0.4s in all.
				this.sequence.Append(DOTween.To(() => this.target.localScale, delegate(Vector3 s)
				{
					this.target.localScale = s;
				}, this.startScale * 1.2f, 0.2f).SetEase(Ease.OutQuad)).Append(DOTween.To(() => this.target.localScale, delegate(Vector3 s)
				{
					this.target.localScale = s;
				}, this.startScale * 0.98f, 0.13333f).SetEase(Ease.InQuad)).Append(DOTween.To(() => this.target.localScale, delegate(Vector3 s)
				{
					this.target.localScale = s;
				}, this.startScale * 1.02f, 0.0666f).SetEase(Ease.OutQuad)).Append(DOTween.To(() => this.target.localScale, delegate(Vector3 s)
				{
					this.target.localScale = s;
				}, this.startScale, 0.06667f).SetEase(Ease.InQuad));
			}
			else
			{
				// Release: shrinks to 0.87x, returns to rest, dips to 0.98x, then returns to rest
				// again.
				this.sequence.Append(DOTween.To(() => this.target.localScale, delegate(Vector3 s)
				{
					this.target.localScale = s;
				}, this.startScale * 0.87f, 0.2333f).SetEase(Ease.InQuad)).Append(DOTween.To(() => this.target.localScale, delegate(Vector3 s)
				{
					this.target.localScale = s;
				}, this.startScale, 0.1777f).SetEase(Ease.OutQuad)).Append(DOTween.To(() => this.target.localScale, delegate(Vector3 s)
				{
					this.target.localScale = s;
				}, this.startScale * 0.98f, 0.0666f).SetEase(Ease.InQuad)).Append(DOTween.To(() => this.target.localScale, delegate(Vector3 s)
				{
					this.target.localScale = s;
				}, this.startScale, 0.06667f).SetEase(Ease.OutQuad));
			}
			// The sequence always ends on the exact start scale.
			this.sequence.OnComplete(delegate
			{
				this.target.localScale = this.startScale;
			});
		}
	}

	private void OnDestroy()
	{
		this.sequence.Kill(false);
	}

	public Transform target;

	public Vector3 startScale;

	protected Sequence sequence;
}
