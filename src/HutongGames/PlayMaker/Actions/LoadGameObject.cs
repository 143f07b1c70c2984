/*
 * Instantiates the prefab named prefabName from Resources as a child of parent through
 * NGUITools.AddChild. It stores the instance unless store is set to none, then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("GameObject")]
	public class LoadGameObject : FsmStateAction
	{
		public FsmString prefabName;

		public FsmGameObject parent;

		public FsmGameObject store;

		public override void OnEnter()
		{
			GameObject gameObject = NGUITools.AddChild(this.parent.Value, Resources.Load<GameObject>(this.prefabName.Value));
			if (!this.store.IsNone)
			{
				this.store.Value = gameObject;
			}
			base.Finish();
		}
	}
}
