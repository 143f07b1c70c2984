/*
 * After the count animation completes, toggles each listed widget's GameObject off and on, which
 * re-runs its disable and enable handling. Nothing is attached when the list is empty.
 */
using DG.Tweening;
using UnityEngine;

public class IntPropLabelWidgetResetter : IntPropLabel {
	public UIWidget[] resetAfterAnimation;

	protected override Tween Animate() {
		var tween = base.Animate();
		if (resetAfterAnimation.Length > 0)
			tween.OnComplete(() => {
				foreach (var w in resetAfterAnimation) {
					w.gameObject.SetActive(false);
					w.gameObject.SetActive(true);
				}
			});
		return tween;
	}
}
