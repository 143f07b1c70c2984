/*
 * Plinko ball that reports peg collisions and killbox entries through callbacks its owner assigns,
 * switches effect objects on and off, and can explode into a growing circle that destroys pegs.
 * The explosion scales are fetched through Messenger GetFloatProperty requests at Start. The index
 * given to ActivateEffect picks which scale an explosion uses, so a value from 0 to 2 must be set
 * before Explode.
 */
using System.Collections;
using Beebyte.Obfuscator;
using DG.Tweening;
using UnityEngine;

namespace Plinko
{	
	[Obfuscation(Exclude=true, ApplyToMembers=true)]
	public class Ball : MonoBehaviour
	{
		public Camera cam;
		public System.Action killCallback;
		public OrangeHit hitCallback;
		public GameObject[] effects;
		public tk2dSprite explodeSprite;
		public float[] explodeScales;
		
		public float explodeTime = 0.2f;
		public Ease explodeEase = Ease.OutExpo;
		/// <summary>
		/// -1 means no effect; ExplodeRoutine indexes explodeScales with this value, so it has to
		/// be set before an explosion.
		/// </summary>
		private int effectIndex = -1;

		/// <summary>
		/// Buffer reused by every overlap query; at most 16 colliders are seen per check.
		/// </summary>
		private Collider2D[] results = new Collider2D[16];

		void Start()
		{
			// Writes entries 0 to 2, so the serialized array needs at least three elements.
			explodeScales[0] = Messenger.Request<float, string>("GetFloatProperty", "PlinkoBallExplode1");
			explodeScales[1] = Messenger.Request<float, string>("GetFloatProperty", "PlinkoBallExplode2");
			explodeScales[2] = Messenger.Request<float, string>("GetFloatProperty", "PlinkoBallExplode3");
		}
		
		void OnCollisionEnter2D(Collision2D collision)
		{
			if(collision.gameObject.CompareTag("Peg"))
			{
				hitCallback(collision.gameObject.GetComponent<Peg>());
			}
		}
		
		void OnTriggerEnter2D(Collider2D other)
		{
			if(other.CompareTag("Killbox"))
			{
				killCallback();
			}
		}
		
		private void Kill()
		{
			if(gameObject.activeInHierarchy)
			{
				gameObject.Recycle<Ball>();
			}
		}
		
		public void ActivateEffect(int index)
		{
			effectIndex = index;
			
			for(int i = 0; i < effects.Length; i++)
			{
				effects[i].SetActive(i == index);
			}

			
			// The trail is turned off whenever an effect is chosen, even -1; only ResetTrail turns
			// it back on.
			GetComponent<TrailRenderer>().enabled = false;
		}
		
		public void ResetTrail()
		{
			ActivateEffect(-1);			
			GetComponent<TrailRenderer>().enabled = true;
		}

		public void Explode(OrangeHit callback)
		{
			StartCoroutine(ExplodeRoutine(callback));
		}
		
		private IEnumerator ExplodeRoutine(OrangeHit callback)
		{		
			var col = GetComponent<CircleCollider2D>();
			var radius = col.radius;
			
			var t = explodeSprite.transform;
			t.localScale = Vector3.one;
			t.gameObject.SetActive(true);	
			explodeSprite.color = Color.white;
			
			// On each tween update the query radius grows with the sprite's scale, e.g. a collider
			// radius of 0.5 at scale 3 checks 1.5 units, and each Normal-state peg inside is
			// reported to the callback and then killed.
			var tween = t.DOScale(explodeScales[effectIndex], explodeTime).SetEase(explodeEase).OnUpdate(() =>
			{
				var explodeRadius = radius * t.localScale.x;
				var count = Physics2D.OverlapCircleNonAlloc(t.position, explodeRadius, results);
				
				for(int i = 0; i < count; i++)
				{
					var item = results[i];
					// Skips the ball's own collider.
					if(item == col)
						continue;
					
					if(item.CompareTag("Peg"))
					{
						var p = item.GetComponent<Peg>();
						if(p.InState(Peg.State.Normal))
						{
							callback(p);
							p.Kill();	
						}
					}
				}
			});
			
			// Fades the sprite's alpha to 0 over the same duration, running alongside the scale
			// tween.
			var fade = DOTween.ToAlpha(()=> 
			{ 
				return explodeSprite.color; 
			}, 
			c=> 
			{ 
				explodeSprite.color = c; 
			}, 
			explodeTime, 
			0);
			
			Messenger.Broadcast("PegExplode");
			// Waits only for the scale tween, then hides the explosion sprite.
			yield return tween.WaitForCompletion();
			
			t.gameObject.SetActive(false);			
		}
	}
}
