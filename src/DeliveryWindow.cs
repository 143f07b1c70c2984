/*
 * Shows a window of reward cards when an "OpenDeliveryWindow" message arrives with a list of
 * rewards. Open sets the header from a saved sender key and then clears that key. It destroys the
 * previous cards and builds one card per distinct reward key, passing how many rewards share that
 * key. Close only asks for unused assets to be unloaded.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Spine;
using SkeletonAnimation = Spine.Unity.SkeletonAnimation; 

public class DeliveryWindow : MonoBehaviour {
	public UIGrid cardGrid;
	public UIScrollView scrollView;
	public RewardCard rewardCard;
	public UILabel header;

	private List<RewardCard> cards;

	void Awake() {
		cards = new List<RewardCard>();

		Messenger.AddListener<List<Reward>>("OpenDeliveryWindow", Open);
		Messenger.AddListener("CloseDeliveryWindow", Close);
	}

	private void Open(List<Reward> rewards) {
		Messenger.Broadcast("OpenDelivery");

		// The header takes one of three forms. An empty sender gives the generic "Delivery" title.
		// A sender found in the monster database gives its name followed by "MonsterSentBack". Any
		// other sender key is localized as it stands.
		string sender = GameSave.GetSaveManager().Get<string>("DeliverySender");
		if(string.IsNullOrEmpty(sender)) {
			header.text = Utils.Localize("Delivery");
		}
		else {
			MonsterData data = DatabaseAsset<MonsterData>.Get(sender);
			if(data == null) {
				header.text = Utils.Localize(sender);
			}
			else {
				header.text = string.Format("{0} {1}", data.name, Utils.Localize("MonsterSentBack"));
			}
		}

		// Clearing the key means a later open with no new sender falls back to the generic header.
		GameSave.GetSaveManager().Set<string>("DeliverySender", string.Empty);

		System.Text.StringBuilder text = new System.Text.StringBuilder();

		foreach(RewardCard card in cards) {
			card.transform.parent = transform;
			NGUITools.DestroyImmediate(card.gameObject);
		}

		cards.Clear();
		cardGrid.Reposition();

		List<string> keys = new List<string>();

		// The keys list makes each key produce one card. For example, rewards keyed [a, b, a] give
		// two cards: a with count 2 and b with count 1.
		foreach(Reward r in rewards) {
			if(!keys.Contains(r.key)) {
				RewardCard card = Instantiate(rewardCard);
				card.transform.parent = cardGrid.transform;
				card.transform.localScale = Vector3.one;

				card.Set(r, rewards.FindAll(re => re.key == r.key).Count);

				cards.Add(card);

				keys.Add(r.key);
			}
		}

		cardGrid.Reposition();
		scrollView.ResetPosition();
	}

	private void Close() {
		Messenger.Broadcast("UnloadUnusedAssets");
	}
}
