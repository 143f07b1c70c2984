/*
 * Fades the floater away in place: it hides the skeleton, fades the text, lifts and fades the
 * icon, then recycles itself.
 */
using UnityEngine;
using DG.Tweening;

public class FloatFadeAway : FloatToUI {
	
	public void BeginAnimationRight()
	{
		count = 0;
		BeginAnimation();
	}

	protected override void FinishAppear()
	{
		skelAnim.skeleton.A = 0;
		FadeText();
		ReachTarget();
		icon.transform.DOLocalMoveY(1,1).SetEase(Ease.InQuad);
		DOTween.ToAlpha(() => icon.color, c => icon.color = c, 0, .5f).SetDelay(.5f).OnComplete(()=>{ 
			this.Recycle();
		});
	}
}
