/*
 * Moves a target object along a BezierPath at a set distance per second once triggered, either at
 * Start or by a call to TriggerEvent. A coroutine applies an optional delay and random start
 * distance, and only then does Update begin advancing. At the path's end the target either fades
 * out through a DOTween alpha tween on its tk2d sprite or Spine skeleton, or reverses direction.
 */
using DG.Tweening;
using UnityEngine;

public class MoveOnPathTrigger : MonoBehaviour {

public enum EndTransition {FadeOut, PingPong}

public GameObject target;
public float speed = 0.1f;
public BezierPath path;

public bool autoStart;
public bool randomStartPos;
public float delay;

public bool rotate;

public EndTransition endTransition;

public float fadeOutTime = 1f;

/// <summary>
/// Distance travelled along the path, in the same units as BezierPath lengths.
/// </summary>
private float posOnPath;

private bool triggered;

private tk2dSprite sprite;
private SkeletonAnimation spine;

private void Awake() {
    sprite = target.GetComponent<tk2dSprite>();
    spine = target.GetComponent<SkeletonAnimation>();
}

void Start () {

    posOnPath = 0f;

    if (autoStart) {
        TriggerEvent();
    }
}

public void TriggerEvent() {
    StartCoroutine("Delay");
}

System.Collections.IEnumerator Delay() {
    if (delay > 0f) {
        yield return new WaitForSeconds(delay);
    }

    triggered = true;

    if (randomStartPos) {
        posOnPath = Random.Range(0f, path.TotalLength);
    }
}

// Update is called once per frame
void Update () {

    if (!triggered) return;

	float dt = Time.deltaTime;
	
	// Speed is distance per second; under PingPong, once this drives posOnPath to zero or below,
	// it is clamped to 0 and speed flips so the mover heads back along the path.
	posOnPath += speed*dt;

    // start of path
    if (endTransition == EndTransition.PingPong && posOnPath <= 0) {
        posOnPath = 0f;
        speed *= -1;
    }

	Vector3 pos, dir;
	bool hasEnded = path.GetPositionAndDirectionReal(posOnPath, out pos, out dir);

    if (hasEnded) {
        path.GetPositionAndDirectionReal(posOnPath, out pos, out dir);

        switch (endTransition) {
            case EndTransition.FadeOut:
                if (sprite != null) {
                    DOTween.ToAlpha(() => sprite.color, c => sprite.color = c, 0f, fadeOutTime);
                } else if (spine != null) {
                    DOTween.To(() => spine.skeleton.A, a => spine.skeleton.A = a, 0f, fadeOutTime);
                }
                // Clearing triggered stops further movement in Update, while the fade tween runs
                // on by itself.
                triggered = false;
                break;

            case EndTransition.PingPong:
                speed *= -1;
                break;
        }
    }

    if (sprite != null) {
        // Comparing the new position with the target's current one turns the object to face its
        // direction of travel.
        sprite.FlipX = pos.x > target.transform.position.x;
    } else if (spine != null) {
        spine.skeleton.FlipX = pos.x > target.transform.position.x;
    }

	target.transform.position = pos;

    if (rotate) {
        // Only the z angle is set, to the path's slope: FlipX above already faces the object left
        // or right.
        Vector3 localRotation = new Vector3(0f, 0f, Mathf.Atan2(dir.x < 0f ? -dir.y : dir.y, Mathf.Abs(dir.x)) * Mathf.Rad2Deg);
        target.transform.localRotation = Quaternion.Euler(localRotation);
    }
}
}
