/*
 * On each enable, re-anchors every listed widget 0.1 s later.
 */
using UnityEngine;

public class LazyAnchors : MonoBehaviour {
	public UIWidget[] naughtyWidgets;

	protected virtual void OnEnable() {
		Invoke("ResetAnchors", 0.1f);
	}

	private void ResetAnchors() {
		foreach (var w in naughtyWidgets) {
			w.ResetAndUpdateAnchors();
		}
	}
}
