/*
 * Shows one vehicle on a selectable card. The icon, title, destination count and speed chevrons
 * are always shown, and the card shows either the cost or a locked look depending on the player's
 * level. Clicking broadcasts VehicleSelected with the card's data, and ShowBorder and HideBorder
 * toggle the selection frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class VehicleCard	 : MonoBehaviour {

	public UISprite icon;
	public UILabel headerLabel;
	public UILabel destinations;
	public UILabel cost;
	public UISprite headerBG;
	public UISprite speedBG;
	public GameObject selectedBorder;
	public UIGrid chevronGrid;
	public UISprite lockIcon;
	public UILabel unlockAtLabel;
	public UIWidget[] lockDim;
	
	VehicleData data;
	public VehicleData Vehicle { get { return data; } }
	
	public void Set (VehicleData _data)
	{
		data = _data;
		
		icon.spriteName = data.icon;
		icon.MakePixelPerfect();
		
		headerLabel.text = Utils.Localize(data.Title);
		destinations.text = data.maxDestinations.ToString();
		
		List<Transform> chevrons = chevronGrid.GetChildList();
		
		// The first data.speed chevrons are coloured blue and the rest yellow, so speed 3 on five
		// chevrons gives three blue and two yellow.
		for (int i = 0; i < chevrons.Count; i++) {
			UISprite chevron = chevrons[i].GetComponent<UISprite>();
			
			if (i < data.speed) {
				chevron.color = new Color32(90, 214, 241, 255);
			} else {
				chevron.color = new Color32(248, 211, 0, 255);
			}
		}
		
		// The card is unlocked when the vehicle's unlock level is at or below the player's. Locked
		// cards hide the cost, set both backgrounds to one muted colour and halve the alpha of the
		// lockDim widgets.
		if (data.LevelUnlocked <= Messenger.Request<int>("Get_Level")) {
			lockIcon.gameObject.SetActive(false);
			cost.transform.parent.gameObject.SetActive(true);
			cost.text = data.cost.ToString();
			unlockAtLabel.gameObject.SetActive(false);
			headerBG.color = data.colour;
			speedBG.color = new Color32(130, 188, 0, 255);
			foreach (UIWidget dim in lockDim) { dim.alpha = 1f; }
		} else {
			lockIcon.gameObject.SetActive(true);
			cost.transform.parent.gameObject.SetActive(false);
			headerBG.color = new Color32(223, 208, 166, 255);
			speedBG.color = new Color32(223, 208, 166, 255);
			unlockAtLabel.gameObject.SetActive(true);
			unlockAtLabel.text = string.Format(Utils.Localize("UnlocksAtText"), data.LevelUnlocked);
			foreach (UIWidget dim in lockDim) { dim.alpha = 0.5f; }
		}
	}
	
	public void ShowBorder()
	{
		selectedBorder.SetActive(true);
	}
	
	public void HideBorder()
	{
		selectedBorder.SetActive(false);
	}
	
	void OnClick()
	{
		Messenger.Broadcast("VehicleSelected", data);
	}
}
