/*
 * Spawns the TutorialLabel prefab from Resources and sets its localization key. It then parents
 * the label under the UI root at the given offset and size. The action finishes at once, but the
 * label stays until OnExit destroys it, so it lives as long as the state.
 */
using System;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Display instructions on UI layer for one state"), ActionCategory("Tutorial")]
	public class InstructionsLabel : FsmStateAction
	{
		[Tooltip("Localization key"), RequiredField]
		public FsmString key;

		[Tooltip("Relative to center of the screen")]
		public FsmVector3 position;

		public FsmGameObject store;

		public int width = 490;

		public int height = 60;

		private UILabel label;

		public override void OnEnter()
		{
			this.label = (UnityEngine.Object.Instantiate(Resources.Load("TutorialLabel")) as GameObject).GetComponent<UILabel>();
			// store is written only when it is bound to a variable.
			if (this.store.UsesVariable)
			{
				this.store.Value = this.label.gameObject;
			}
			UILocalize component = this.label.GetComponent<UILocalize>();
			component.key = this.key.Value;
			// "UIRoot" is searched first, then "UI Root"; one of the two must exist for the
			// parenting step to work.
			GameObject gameObject = GameObject.Find("UIRoot");
			if (!gameObject)
			{
				gameObject = GameObject.Find("UI Root");
			}
			this.label.transform.parent = gameObject.transform;
			this.label.transform.localScale = Vector3.one;
			this.label.transform.localPosition = this.position.Value;
			this.label.width = this.width;
			this.label.height = this.height;
			base.Finish();
		}

		public override void OnExit()
		{
			if (this.label.gameObject != null)
			{
				UnityEngine.Object.Destroy(this.label.gameObject);
			}
		}
	}
}
