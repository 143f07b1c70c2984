/*
 * Enables or disables colliders on a target object so it stays visible but cannot be hit, or can
 * be hit again. DoActivateGameObject resolves the owner-default target. It then either walks the
 * whole hierarchy through SetActiveRecursively or changes only the target's own collider. The
 * target is remembered in activatedGameObject so OnExit can write the inverse state back when
 * resetOnExit is set. With everyFrame the work repeats in OnUpdate and the action does not finish
 * by itself.
 */
using System;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Physics)]
	[Tooltip("Activates/deactivates an object's collider. Use this to enable/disable buttons or other tappable objects while keeping them visible.")]
	public class ActivateCollider : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The gameObject with the collider to activate/deactivate.")]
		public FsmOwnerDefault gameObject;

		[RequiredField]
		[Tooltip("Check to activate, uncheck to deactivate.")]
		public FsmBool activate;

		[Tooltip("Recursively activate/deactivate all children's Colliders.")]
		public FsmBool recursive;

		[Tooltip("Reset the game objects when exiting this state. Useful if you want an object to be active only while this state is active.\nNote: Only applies to the last Game Object activated/deactivated (won't work if Game Object changes).")]
		public bool resetOnExit;

		[Tooltip("Repeat this action every frame. Useful if Activate changes over time.")]
		public bool everyFrame;

		/// <summary>
		/// Last object the action was applied to. It stays null until a target resolves, and while
		/// it is null OnExit does nothing.
		/// </summary>
		private GameObject activatedGameObject;

		public override void Reset()
		{
			this.gameObject = null;
			this.activate = true;
			this.recursive = true;
			this.resetOnExit = false;
			this.everyFrame = false;
		}

		public override void OnEnter()
		{
			this.DoActivateGameObject();
			if (!this.everyFrame)
			{
				base.Finish();
			}
		}

		public override void OnUpdate()
		{
			this.DoActivateGameObject();
		}

		public override void OnExit()
		{
			if (this.activatedGameObject == null)
			{
				return;
			}
			if (this.resetOnExit)
			{
				// The inverse comes from the current activate and recursive values at exit. If
				// activate flipped from true to false since the last apply, exit writes true, not
				// false.
				if (this.recursive.Value)
				{
					this.SetActiveRecursively(this.activatedGameObject, !this.activate.Value);
				}
				else if (this.activatedGameObject.GetComponent<Collider>() != null)
				{
					this.activatedGameObject.GetComponent<Collider>().enabled = !this.activate.Value;
				}
				else if (this.activatedGameObject.GetComponent<Collider2D>() != null)
				{
					this.activatedGameObject.GetComponent<Collider2D>().enabled = !this.activate.Value;
				}
			}
		}

		private void DoActivateGameObject()
		{
			GameObject ownerDefaultTarget = base.Fsm.GetOwnerDefaultTarget(this.gameObject);
			// An unresolved target returns early and leaves activatedGameObject pointing at the
			// previous target.
			if (ownerDefaultTarget == null)
			{
				return;
			}
			// Non-recursive mode changes one component only: a 3D Collider wins over a Collider2D.
			// An object with neither is left unchanged but still recorded as the activated object.
			if (this.recursive.Value)
			{
				this.SetActiveRecursively(ownerDefaultTarget, this.activate.Value);
			}
			else if (ownerDefaultTarget.GetComponent<Collider>() != null)
			{
				ownerDefaultTarget.GetComponent<Collider>().enabled = this.activate.Value;
			}
			else if (ownerDefaultTarget.GetComponent<Collider2D>() != null)
			{
				ownerDefaultTarget.GetComponent<Collider2D>().enabled = this.activate.Value;
			}
			this.activatedGameObject = ownerDefaultTarget;
		}

		public void SetActiveRecursively(GameObject go, bool state)
		{
			// Each node follows the same 3D-first rule, then every child Transform is visited
			// depth-first. A parent with two childless children gives three calls.
			if (go.GetComponent<Collider>() != null)
			{
				go.GetComponent<Collider>().enabled = state;
			}
			else if (go.GetComponent<Collider2D>() != null)
			{
				go.GetComponent<Collider2D>().enabled = state;
			}
			foreach (Transform transform in go.transform)
			{
				this.SetActiveRecursively(transform.gameObject, state);
			}
		}
	}
}
