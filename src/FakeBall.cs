/*
 * Hides the ball's renderer, plays a one-shot Spine hit animation in its place and spawns a "+1"
 * floating text at its position; Reset reverses both toggles.
 */
using Spine;
using UnityEngine;

public class FakeBall : MonoBehaviour
{
	public SkeletonAnimation anim;
	public FloatingText floaterPrefab;
	public new Renderer renderer;

	public void Reset()
	{
		renderer.enabled = true;
		anim.gameObject.SetActive(false);
	}

	public void Explode()
	{
		renderer.enabled = false;
		anim.gameObject.SetActive(true);
		anim.state.SetAnimation(0, "yellow_hit2", false);
		
		var floater = Instantiate<FloatingText>(floaterPrefab);
        floater.Go("+1", transform.position);
	}
}
