/*
 * Turns off every collider in the scene except those on the target objects, so only the targets
 * can be hit, and turns them back on at exit. Static lists collect every Collider and Collider2D
 * found and are shared by all instances. Per-instance lists record which ones were already
 * disabled so exit leaves them off. With everyFrame, OnUpdate catches colliders created later, and
 * queue messages set a flag that makes OnLateUpdate run exit and then enter again.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Tutorial"), Tooltip("Deactivates every collider except the one belonging to the target.")]
	public class IsolateCollider : FsmStateAction
	{
		/// <summary>
		/// Set true by OnEnter and false by OnExit; with two overlapping instances, the first exit
		/// clears it.
		/// </summary>
		public static bool Isolating;

		[Tooltip("The gameObject with the collider to activate/deactivate."), RequiredField]
		public FsmGameObject[] targets;

		[Tooltip("Repeat this action every frame. Useful if Activate changes over time.")]
		public bool everyFrame;

		/// <summary>
		/// Shared by all instances and not cleared in this class. Destroyed colliders stay as null
		/// entries, which the loops over these lists skip.
		/// </summary>
		private static BestList<Collider> colliders;

		private static BestList<Collider2D> colliders2D;

		/// <summary>
		/// Colliders already disabled before isolation, which exit leaves disabled.
		/// </summary>
		private BestList<Collider> deactiveColliders;

		private BestList<Collider2D> deactiveColliders2D;

		private BestList<GameObject> targetObjects;

		private float time;

		private bool messagesAdded;

		private bool reset;

		public override void Reset()
		{
			this.everyFrame = false;
		}

		public override void OnEnter()
		{
			// The static lists are created on the first entry of any instance.
			if (IsolateCollider.colliders == null)
			{
				IsolateCollider.colliders = new BestList<Collider>();
				IsolateCollider.colliders2D = new BestList<Collider2D>();
			}
			this.GetColliders();
			this.deactiveColliders = new BestList<Collider>();
			this.deactiveColliders2D = new BestList<Collider2D>();
			this.targetObjects = new BestList<GameObject>();
			// Each non-null target gets both its 3D and 2D colliders forced on, so a target that
			// was disabled before entry becomes tappable.
			foreach (FsmGameObject fsmGameObject in this.targets)
			{
				if (fsmGameObject.Value != null)
				{
					this.targetObjects.Add(fsmGameObject.Value);
					if (fsmGameObject.Value.GetComponent<Collider>() != null)
					{
						fsmGameObject.Value.GetComponent<Collider>().enabled = true;
					}
					if (fsmGameObject.Value.GetComponent<Collider2D>() != null)
					{
						fsmGameObject.Value.GetComponent<Collider2D>().enabled = true;
					}
				}
			}
			// targetObjects must be filled first, or DoIsolate would disable the targets'
			// colliders too.
			this.DoIsolate();
			IsolateCollider.Isolating = true;
			if (Debug.isDebugBuild)
			{
				UICamera.onPress += this.StopIso;
			}
			if (!this.everyFrame)
			{
				base.Finish();
			}
			else
			{
				// Joining a queue or showing a queue callout requests a full redo of the isolation
				// on the next late update.
				Messenger.AddListener("EnteredQueue", new Callback(this.DisableMonsters));
				Messenger.AddListener("EnteredVipQueue", new Callback(this.DisableMonsters));
				Messenger.AddListener("ShowQueueCallout", new Callback(this.DisableMonsters));
				this.messagesAdded = true;
			}
		}

		private void DisableMonsters()
		{
			this.reset = true;
		}

		private void StopIso(GameObject go, bool isDown)
		{
			// Debug builds only: a press with exactly four touches starts a 4-second tween that
			// moves the owner to where it already is and calls OnExit on completion. Any other
			// press kills tweens with the owner as id, cancelling that pending exit.
			if (Input.touchCount == 4)
			{
				base.Owner.transform.DOMove(base.Owner.transform.position, 4f, false).SetId(base.Owner).OnComplete(new TweenCallback(this.OnExit));
			}
			else
			{
				DOTween.Kill(base.Owner, false);
			}
		}

		public override void OnLateUpdate()
		{
			// Exit then enter turns the listed colliders back on, rescans the scene and isolates
			// again, so colliders that appeared since entry are covered.
			if (this.reset)
			{
				this.OnExit();
				this.OnEnter();
				this.reset = false;
			}
		}

		public override void OnUpdate()
		{
			if (!this.everyFrame)
			{
				return;
			}
			// Each frame, colliders not yet in the static list are added. Ones already disabled
			// are recorded so exit keeps them off, and enabled ones are switched off.
			foreach (Collider collider in UnityEngine.Object.FindObjectsOfType<Collider>())
			{
				if (!(collider == null) && !IsolateCollider.colliders.Contains(collider))
				{
					IsolateCollider.colliders.Add(collider);
					if (!collider.enabled)
					{
						this.deactiveColliders.Add(collider);
					}
					else
					{
						collider.enabled = false;
					}
				}
			}
			foreach (Collider2D collider2D in UnityEngine.Object.FindObjectsOfType<Collider2D>())
			{
				if (!(collider2D == null) && !IsolateCollider.colliders2D.Contains(collider2D))
				{
					IsolateCollider.colliders2D.Add(collider2D);
					if (!collider2D.enabled)
					{
						this.deactiveColliders2D.Add(collider2D);
					}
					else
					{
						collider2D.enabled = false;
					}
				}
			}
		}

		public override void OnExit()
		{
			if (this.messagesAdded && !SceneManager.ClearedMessenger)
			{
				Messenger.RemoveListener("EnteredQueue", new Callback(this.DisableMonsters));
				Messenger.RemoveListener("EnteredVipQueue", new Callback(this.DisableMonsters));
				Messenger.RemoveListener("ShowQueueCallout", new Callback(this.DisableMonsters));
				this.messagesAdded = false;
			}
			// A listed collider is turned on unless it belongs to a target or was recorded as
			// already disabled. Example: A on and B off before entry leaves A on and B off after
			// exit.
			foreach (Collider collider in IsolateCollider.colliders)
			{
				if (!(collider == null))
				{
					if (this.targetObjects.Contains(collider.gameObject) || this.deactiveColliders.Contains(collider))
					{
						continue;
					}
					collider.enabled = true;
				}
			}
			foreach (Collider2D collider2D in IsolateCollider.colliders2D)
			{
				if (!(collider2D == null))
				{
					if (this.targetObjects.Contains(collider2D.gameObject) || this.deactiveColliders2D.Contains(collider2D))
					{
						continue;
					}
					collider2D.enabled = true;
				}
			}
			foreach (GameObject gameObject in this.targetObjects)
			{
				if (!(gameObject == null))
				{
					// Each non-null target is announced with "UnisolateCollider", pairing with the
					// "IsolateCollider" message sent by DoIsolate.
					Messenger.Broadcast<GameObject>("UnisolateCollider", gameObject);
				}
			}
			IsolateCollider.Isolating = false;
			if (Debug.isDebugBuild)
			{
				UICamera.onPress -= this.StopIso;
			}
		}

		private void DoIsolate()
		{
			foreach (Collider collider in IsolateCollider.colliders)
			{
				if (!(collider == null))
				{
					// Target colliders are skipped so the ones forced on in OnEnter stay on.
					if (this.targetObjects.Contains(collider.gameObject))
					{
						continue;
					}
					// A disabled collider not yet recorded is recorded and left as is; every other
					// non-target collider is switched off.
					if (!this.deactiveColliders.Contains(collider) && !collider.enabled)
					{
						this.deactiveColliders.Add(collider);
					}
					else
					{
						collider.enabled = false;
					}
				}
			}
			foreach (Collider2D collider2D in IsolateCollider.colliders2D)
			{
				if (!(collider2D == null))
				{
					if (this.targetObjects.Contains(collider2D.gameObject))
					{
						continue;
					}
					if (!this.deactiveColliders2D.Contains(collider2D) && !collider2D.enabled)
					{
						this.deactiveColliders2D.Add(collider2D);
					}
					else
					{
						collider2D.enabled = false;
					}
				}
			}
			foreach (GameObject gameObject in this.targetObjects)
			{
				if (!(gameObject == null))
				{
					Messenger.Broadcast<GameObject>("IsolateCollider", gameObject);
				}
			}
		}

		private void GetColliders()
		{
			// Adds each found collider to the shared lists only if it is not already there, so
			// each appears once.
			foreach (Collider collider in UnityEngine.Object.FindObjectsOfType<Collider>())
			{
				if (!IsolateCollider.colliders.Contains(collider))
				{
					IsolateCollider.colliders.Add(collider);
				}
			}
			foreach (Collider2D collider2D in UnityEngine.Object.FindObjectsOfType<Collider2D>())
			{
				if (!IsolateCollider.colliders2D.Contains(collider2D))
				{
					IsolateCollider.colliders2D.Add(collider2D);
				}
			}
		}
	}
}
