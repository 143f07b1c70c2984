/*
 * Pops up a wrapped gift with a reward card built from a key and type; the giver is either a fixed
 * name or taken from a monster's data. OpenGift plays "tap" and then loops "card_idle". The gift
 * animation's "appear" event fades the card in, and its "particle" event sends the sparkle and
 * unwrap messages. Close restores drag and input, and 0.1 s later sends GiftTut if the last
 * monster gift was marked VIP. The card is created once and reused for every popup.
 */
using UnityEngine;
using DG.Tweening;
using Spine;

public class GiftWindow : MonoBehaviour
{
	public GameObject closedGroup;
	public UILabel nameLabel;
    public GameObject vipIcon;
    public SkeletonAnimation monsterAnim;
    public UILabel messageLabel;
    public SkeletonAnimation giftAnim;
	public GameObject portrait;
    public Transform cardBone;
    public RewardCard cardPrefab;

	/// <summary>
	/// Guards the animation event subscription so repeated popups do not stack duplicate handlers.
	/// </summary>
	private bool listened = false;
    private RewardCard card;
    private UIWidget cardWidget;
    private bool isVip;

    void Awake()
	{
		Messenger.AddListener<string, string, MonsterData>("PopupGift", Popup);
        Messenger.AddListener<string, string>("TutorialGift", Popup);
	}

    void Popup(string key, string type)
    {
        Popup(key, type, null);
    }

	void Popup(string key, string type, MonsterData monster)
	{
		Messenger.Broadcast("DisableDrag");
		Messenger.Broadcast("DisableInput");
		gameObject.SetActive(true);
		closedGroup.SetActive(true);
		giftAnim.GetComponent<Collider>().enabled = true;
		giftAnim.skeleton.SetToSetupPose();
		giftAnim.state.SetAnimation(0, "gift_idle", true);

        if (card == null)
        {
            card = Instantiate(cardPrefab) as RewardCard;
            card.transform.parent = cardBone;
            card.transform.localScale = Vector3.one;
            card.transform.localPosition = Vector3.zero;
            NGUITools.SetLayer(card.gameObject, cardBone.gameObject.layer);
        }

        cardWidget = card.GetComponent<UIWidget>();
        // The card starts invisible and is revealed only when the animation fires "appear".
        cardWidget.alpha = 0;

		if (!listened)
		{
			giftAnim.state.Event += (state, trackIndex, e) =>
			{
				if (e.Data.Name == "appear")
				{
					// Fades the card's alpha from its current value to 1 over 0.27 s at a linear
					// rate.
					DOTween.To(() => cardWidget.alpha, (a) => cardWidget.alpha = a, 1, 0.27f).SetEase(Ease.Linear);
				}
                else if (e.Data.Name == "particle")
                {
                    Messenger.Broadcast("StopSparkleIdle");
                    Messenger.Broadcast("SparkleBurst", Vector3.up * 175);
                    Messenger.Broadcast("UnwrapRoom");
                }
			};
			listened = true;
		}

        // The two-argument overload passes a null monster, which takes this fixed-giver path
        // without a portrait.
        if (monster == null)
        {
            vipIcon.SetActive(false);
            nameLabel.text = "Donny";
            portrait.SetActive(false);
        }
        else
        {
            portrait.SetActive(true);
            // A monster that is not custom counts as VIP and gets the VIP message and icon.
            isVip = !monster.custom;
            messageLabel.text = Utils.Localize(isVip ? "GiftMessageVip" : "GiftMessageMystery");
            vipIcon.SetActive(isVip);
            nameLabel.text = monster.name;
            monsterAnim.skeletonDataAsset = monster.skeleton;
            monsterAnim.AnimationName = null;
            monsterAnim.Reset();

            // A custom monster uses its own skin name; otherwise the skeleton asset's name is
            // used. Either way, "_idle" is appended to form the animation name.
            string skin = monster.custom ? monster.skin : monster.skeleton.name;
            monsterAnim.AnimationName = skin + "_idle";
        }

        card.Set(new Reward(type, key), 1);
        Messenger.Broadcast("OpenLureGift");

        Messenger.Broadcast("SparkleIdle", Vector3.zero);
	}

	public void OpenGift()
	{
		closedGroup.SetActive(false);
		giftAnim.state.SetAnimation(0, "tap", false);
		giftAnim.state.AddAnimation(0, "card_idle", true, 0);
		// The collider is turned off so the gift cannot be tapped again while the card shows.
		giftAnim.GetComponent<Collider>().enabled = false;
	}

	public void Close()
	{
        card.UnloadFurnitureTexture();
        Messenger.Broadcast("UnloadUnusedAssets");
		Messenger.Broadcast("PopUIBase");
		Messenger.Broadcast("EnableDrag");
		Messenger.Broadcast("EnableInput");
        Messenger.Broadcast("CloseGift");
        // Delays the possible GiftTut broadcast by 0.1 s after the close messages.
        Invoke("Disable", 0.1f);
	}

    void Disable()
    {
        if (isVip)
        {
            Messenger.Broadcast("GiftTut");
        }
    }
}
