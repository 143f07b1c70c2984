/*
 * A store button for a theme that shows either the theme icon or a lock. Non-legendary themes
 * unlock at the theme's unlock level. Legendary themes unlock when any set case names the theme as
 * its mythical theme. Clicking an unlocked button opens the theme's tab, toggles the theme list
 * and clears the store radio group. Clicking a locked one shows a tooltip with the unlock level,
 * or "???" for legendary themes.
 */
using UnityEngine;
using System.Linq;

public class StoreThemeButton : MonoBehaviour 
{
	public UISprite icon;
	public UISprite bg;
	public LockedToolTip toolTip;
	public RadioButton themeButton;
	
	private ThemeData data;
	
	public void Init (ThemeData theme, int playerLevel)
	{
		data = theme;
		
		if (data.rarity != "legendary") 
		{
			Refresh(playerLevel);
		}
		else
		{
			bool unlocked = false;
			foreach(CaseData c in DatabaseAsset<CaseData>.Where(c => c.IsSet))
			{
				if(c.mythicalTheme == data.key)
				{
					unlocked = true;
					break;
				}
			}
			
			Refresh(unlocked);
		}
	}
	
	public void Refresh(int playerLevel)
	{
		Refresh(playerLevel >= data.UnlockLevel);
	}
	
	private void Refresh(bool unlocked)
	{
		icon.spriteName = unlocked ? data.icon : "Icon_lock";
		icon.MakePixelPerfect();
		bg.spriteName = unlocked ? "rec_btn" : "rec_btn_disable";
	}

	private void OnClick()
	{
		// Lock state is read back from the icon sprite name, so this must match the name set in
		// Refresh.
		if(icon.spriteName != "Icon_lock")
		{
			Messenger.Broadcast<string>("OpenStoreTab", data.key);
			Messenger.Broadcast("ToggleFurnitureThemes");
			themeButton.Deselect();
			Messenger.Broadcast<string, bool>("DeselectRadioButtonGroup", "store", false);
		}	
		else
		{
			string desc = string.Format(Utils.Localize("UnlocksAtText"), 
											data.UnlockLevel);
			// The theme title is wrapped in a colour tag, and legendary themes hide the unlock
			// level.
			ToolTipInfo info = new ToolTipInfo(){ title = Utils.Localize("UnlocksAtTitle"), 
				desc = data.rarity != "legendary" ? string.Format("[009ADD]{0}[-] {1}", Utils.Localize(data.title), desc)
				: string.Format("[009ADD]{0}[-] ???", Utils.Localize(data.title)),
				target = this.gameObject.transform,
				side = ToolTipInfo.Side.Left
			};
			
			Messenger.Broadcast<ToolTipInfo>("SetToolTip", info);
		}
	}
}
