/*
 * Shows one lobby unlock as an icon and caption. On click it broadcasts a tooltip above itself
 * with the title and description stored by Set, so Set must run before the first click.
 */
using UnityEngine;
using DG.Tweening;

public class LobbyUnlockIcon : MonoBehaviour {
	const float BUBBLE_BLOOP_TIME		= 0.15f;
	
	public UISprite						icon;
	public UILabel						label;

	string								title;
	string								desc;

	public void Set (string sprite, string _title, string _desc) {
		icon.spriteName = sprite;
		icon.MakePixelPerfect();
		title = _title;
		desc = _desc;
		label.text = title;
	}


	void OnClick () {
		Messenger.Broadcast("SetToolTip", new ToolTipInfo() { title = title, 
															  desc = desc, 
															  target = gameObject.transform,
															  side = ToolTipInfo.Side.Top } );
	}
}
