/*
 * Controls a pooled Plinko peg that reacts once to a ball hit by changing sprite and then staying,
 * vanishing after a delay, or exploding. An explosion spawns a Spine animation, hides the peg and
 * waits, then grows the peg and clears nearby normal pegs through a callback. It also reports any
 * ball inside the blast through a second callback. Kill only deactivates the object, and OnEnable
 * restores sprite, scale, colour and collider, so pegs can be reused.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

namespace Plinko
{
	public class Peg : MonoBehaviour
	{
		public enum State
		{
			Normal,
			Hit,
			Exploding
		}

		public enum Type
		{
			Solid,
			Destroy,
			Explode
		}

		private const float DESTROY_DELAY = 0.2f;

		private const float EXPLODE_SCALE = 7f;

		private const float EXPLODE_TIME = 0.2f;

		private const Ease EXPLODE_EASE = Ease.OutExpo;

		private const float EXPLODE_DELAY = 0.7f;

		public Type type;

		public bool orange;

		/// <summary>
		/// Moves Normal to Hit on the first hit, and to Exploding for Explode pegs. OnEnable resets
		/// it, so repeat hits are ignored until reuse.
		/// </summary>
		private State state = State.Normal;

		private tk2dSprite sprite;

		public bool InState(State _state)
		{
			return state == _state;
		}

		private void Awake()
		{
			sprite = GetComponent<tk2dSprite>();
		}

		private void OnEnable()
		{
			state = State.Normal;
			if (orange)
			{
				sprite.SetSprite("peg_yellow");
			}
			else
			{
				sprite.SetSprite((type != Type.Explode) ? "peg_blue" : "peg_red");
			}
			base.transform.localScale = Vector3.one;
			sprite.color = Color.white;
			sprite.enabled = true;
			// The collider is sized from the first custom collider of the current sprite
			// definition, so the sprite must be set before this.
			CircleCollider2D component = GetComponent<CircleCollider2D>();
			component.enabled = true;
			tk2dSpriteColliderDefinition colliderDefinition = sprite.GetCurrentSpriteDef().customColliders[0];
			component.radius = colliderDefinition.Radius;
			component.offset = colliderDefinition.origin;
			GetComponent<Renderer>().enabled = true;
		}

		public void Hit(OrangeHit callback, OrangeHit ballback, SkeletonAnimation hitAnimation)
		{
			// Only a Normal peg reacts, so a ball touching it again or a blast reaching it
			// mid-explosion does nothing.
			if (state != State.Normal)
			{
				return;
			}
			state = State.Hit;
			if (orange)
			{
				sprite.SetSprite("peg_yellow_hit");
			}
			else if (type == Type.Explode)
			{
				sprite.SetSprite("peg_red_hit");
			}
			else
			{
				sprite.SetSprite("peg_blue_hit");
			}
			switch (type)
			{
			case Type.Destroy:
				Invoke("Kill", 0.2f);
				break;
			case Type.Explode:
				StartCoroutine(DelayedExplode(callback, ballback, hitAnimation));
				break;
			case Type.Solid:
				break;
			}
		}

		/// <summary>
		/// Exploding both blocks Hit and stops other blasts from killing this peg through the
		/// Normal check below.
		/// </summary>
		private IEnumerator DelayedExplode(OrangeHit callback, OrangeHit ballback, SkeletonAnimation hitAnimation)
		{
			state = State.Exploding;
			Transform t = base.transform;
			CircleCollider2D col = GetComponent<CircleCollider2D>();
			float radius = col.radius;
			// The overlap query fills this buffer, so at most 8 colliders are handled per update.
			Collider2D[] results = new Collider2D[8];
			SkeletonAnimation anim = hitAnimation.Spawn(t.position);
			anim.Reset();
			anim.AnimationName = "explode";
			anim.state.Event += delegate(Spine.AnimationState state, int trackIndex, Spine.Event e)
			{
				if (e.Data.name == "sfx")
				{
					MasterAudio.PlaySound(e.String, 1f, null, 0f);
				}
			};
			GetComponent<Renderer>().enabled = false;
			// The peg stays solid but invisible for 0.7 s while the animation plays, before the
			// blast area grows.
			yield return new WaitForSeconds(0.7f);
			col.enabled = false;
			t.DOScale(7f, 0.2f).SetEase(Ease.OutExpo).OnUpdate(delegate
			{
				// The blast radius scales with the tween. For example, a collider radius of 0.25
				// at scale 7 reaches 1.75.
				float scaledRadius = radius * t.localScale.x;
				int count = Physics2D.OverlapCircleNonAlloc(t.position, scaledRadius, results);
				for (int i = 0; i < count; i++)
				{
					Collider2D other = results[i];
					if (!(other == col))
					{
						if (other.CompareTag("Peg"))
						{
							Peg component = other.GetComponent<Peg>();
							// Caught pegs are reported and deactivated outright, so an Explode peg
							// caught here does not explode in turn.
							if (component.state == State.Normal)
							{
								callback(component);
								component.Kill();
							}
						}
						else if (other.CompareTag("Ball"))
						{
							// This can fire on every tween update while a ball overlaps the blast.
							ballback(this);
						}
					}
				}
			});
			Tweener fade = DOTween.ToAlpha(() => sprite.color, delegate(Color c)
			{
				sprite.color = c;
			}, 0.2f, 0f);
			Messenger.Broadcast("PegExplode");
			yield return fade.WaitForCompletion();
			// Waits until track 0 has nothing playing before returning the animation to its pool.
			while (anim.state.GetCurrent(0) != null)
			{
				yield return null;
			}
			anim.Recycle();
			Kill();
		}

		public void Kill()
		{
			base.gameObject.SetActive(false);
		}
	}
}
