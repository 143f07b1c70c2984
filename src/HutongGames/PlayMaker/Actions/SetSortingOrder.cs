/*
 * State action that assigns a sorting layer name and order to the target's Renderer, or to every
 * Renderer beneath it when recursive is set, then finishes.
 */
using UnityEngine;
using Beebyte.Obfuscator;

namespace HutongGames.PlayMaker.Actions
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	[ActionCategory("RenderSettings")]
	public class SetSortingOrder : FsmStateAction
	{
		public FsmGameObject target;
        public string layer;
		public FsmInt order;
		public bool recursive;
		public bool includeInactive;
		
		public override void OnEnter()
		{
			if(recursive)
			{
				// includeInactive decides whether renderers on inactive children are changed too;
				// the target's own Renderer is included in the results.
				foreach(var item in target.Value.GetComponentsInChildren<Renderer>(includeInactive))
				{
					SetSort(item);
				}
			}
			else
			{
				var r = target.Value.GetComponent<Renderer>();
				SetSort(r);
			}
			Finish();
		}

		private void SetSort(Renderer r)
		{
			// A target with no Renderer gives null from GetComponent, which is skipped here.
			if(r)
			{
				r.sortingLayerName = layer;
				r.sortingOrder = order.Value;
			}
		}
	}
}
