/*
 * Shows a text label that drifts by a fixed offset and fades out, then returns itself to a pool or
 * destroys its GameObject. Go sets the text and position, activates the object, restores full
 * opacity and starts two tweens: a relative move, and a delayed fade whose completion decides the
 * object's fate. OnDestroy kills the stored fade tween.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class FloatingText : MonoBehaviour {

	public enum CompleteType {
		Recycle,
		Destroy
	}

	/// <summary>
	/// The move is relative, so this is added to the start position; for example, pos (1,0,0) with
	/// (0,2,0) ends at (1,2,0).
	/// </summary>
	public Vector3 relativeDestination;	// cumulative destination amount
	public float duration;
	/// <summary>
	/// The fade lasts duration minus this delay, so both tweens end together; for example, duration
	/// 1.5 and alphaDelay 0.5 give a 1-second fade.
	/// </summary>
	public float alphaDelay;	// wait this amount of time from start to begin fading out
	public CompleteType completeType;
	public TextMeshPro textMesh;
	public tk2dSprite icon;

	private Tweener tween;
	public Ease moveEase = Ease.Linear;
	
	// go to a position
	public void Go(string text, Vector3 pos) {
		// set text
		textMesh.text = text;
		transform.position = pos;
		gameObject.SetActive(true);
		transform.position = pos;
		// Opacity is restored because a recycled instance was left at alpha 0 by its previous
		// fade.
		Color alpha = textMesh.color;
		alpha.a = 1f;
		textMesh.color = alpha;
		transform.DOMove(relativeDestination, duration).SetRelative(true).SetEase(moveEase);
		float fadeDuration = duration - alphaDelay;
		// The fade's completion, not the move's, triggers recycling or destruction.
		tween = DOTween.ToAlpha(() => textMesh.color, x => textMesh.color = x, 0f, fadeDuration).SetDelay(alphaDelay).SetEase(Ease.OutQuad).OnComplete(() => {
			if(completeType == CompleteType.Recycle) {
				this.Recycle();
			} else if (completeType == CompleteType.Destroy) {
				Destroy(this.gameObject);
			}
		});
		// sprite fade (overlay)
		if(icon != null) {
			// The icon is reset to opaque white for the same reuse reason, but its tween is not
			// stored.
			icon.color = Color.white;
			DOTween.ToAlpha(() => icon.color, x => icon.color = x, 0f, fadeDuration).SetDelay(alphaDelay);
		}
	}

    void OnDestroy() {
        if(tween != null) {
			tween.Kill();
		}
    }
}
