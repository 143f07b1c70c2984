/*
 * Stays hidden until a "RewardPopup" message arrives, then shows the reward name and its sprite,
 * choosing the icon atlas from the reward type.
 */
using UnityEngine;

public class RewardPopup : MonoBehaviour 
{
	public UIAtlas furnitureAtlas;
	public UIAtlas iconsAtlas;
	public UILabel label;
	public UISprite icon;

	void Start()
	{
		Messenger.AddListener<string, string, string>("RewardPopup", OnReward);
		gameObject.SetActive(false);
	}

	void OnReward(string rewardName, string type, string icon)
	{
		label.text = rewardName;
		gameObject.SetActive(true);
		// Other types keep whatever atlas was assigned last.
		if(type == "paint")
			this.icon.atlas = iconsAtlas;
		else if(type == "furniture")
			this.icon.atlas = furnitureAtlas;
		this.icon.spriteName = icon;
		this.icon.MakePixelPerfect();
	}
}
