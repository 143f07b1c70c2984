/*
 * Drives a reward reveal screen. One of five Messenger messages sets it up for plain rewards, a
 * case clue, a bare clue or a monster. The player then taps the box (OpenBox) and presses Next
 * repeatedly. Each step takes the front reward off the stored list and plays a Spine box
 * animation, and its "appear" event, handled in BoxEvent, shows the card or clue picture and the
 * Next button. Once the list is empty, Next moves on to the monster or the clue, and the flags set
 * along the way (wasClue, sawMonster, clueNotFound) decide how a later Next closes the layer and
 * what it broadcasts.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine;

public class ClueReward : MonoBehaviour
{
	public UITexture		texture;
	
	public SkeletonAnimation monster;
	public SkeletonAnimation box;
	
	public UILabel 			progress;
	public UILabel			header;
	public UILabel			location;
	public GameObject		nextButton;
	
	public Transform		cardBone;
	public RewardCard		cardPrefab;
	
	bool isMonster;
	bool isClue;
	bool isClueOnly;
	bool wasClue;
	bool clueNotFound;
	bool acceptedInvestigate;
	bool sawMonster;
	bool popWhenDone;
	
	MonsterData mData;
	List<Reward> rewards;
	
    RewardCard rewardCard;
	LocationData locationData;
	ClueData clue;
	
	void Awake()
	{
		Messenger.AddListener<string, CaseData, string, List<Reward>>("SetClueReward", Set);
		Messenger.AddListener<string>("SetClueRewardOnly", Set);
		Messenger.AddListener<string>("SetClueRewardWithConfirm", SetWithConfirm);
		Messenger.AddListener<MonsterData, string, List<Reward>>("SetMonsterReward", SetMonster);
		Messenger.AddListener<string, List<Reward>>("SetRewards", Set);	//For Vault Rewards
		GetComponent<UIElement>().doneButton = true;
	}

	/// <summary>
	/// Common reset that every other setup path calls first: it clears every mode flag, shows the
	/// closed box looping "gift_idle", and hides the card, texture, monster, progress label and
	/// Next button.
	/// </summary>
	void Set(string currentCountry, List<Reward> _rewards)
	{
		clue = null;
		isMonster = false;
		sawMonster = false;
		wasClue = false;
		isClue = false;
		isClueOnly = false;
		
		// The list is kept by reference, so the rewards that OpenBox and Next remove also leave
		// the caller's list.
		rewards = _rewards;
		clueNotFound = false;
		popWhenDone = false;

		// The card is created on the first setup and reused by every later one.
		if(rewardCard == null)
		{
			rewardCard = Instantiate(cardPrefab) as RewardCard;
			rewardCard.transform.parent = cardBone;
			rewardCard.transform.localScale = Vector3.one;
			rewardCard.transform.localPosition = new Vector3(8.18f,-6.86f,0);
			
			NGUITools.SetLayer(rewardCard.gameObject, cardBone.gameObject.layer);
		}
		
		box.GetComponent<BoxCollider>().enabled = true;
		texture.gameObject.SetActive(false);
		monster.gameObject.SetActive(false);	//Box Only Clue
		box.gameObject.SetActive(true);
		
		progress.gameObject.SetActive(false);
		header.gameObject.SetActive(true);
		
		nextButton.gameObject.SetActive(false);
		rewardCard.gameObject.SetActive(false);
		box.state.SetAnimation(0,"gift_idle",true);
		box.skeleton.SetToSetupPose();
		
		locationData = DatabaseAsset<LocationData>.Get(currentCountry);
		
		// An unknown country key yields no location data and leaves the location label empty.
		location.text = locationData != null ? Utils.Localize(locationData.title) : string.Empty;
		header.text = Utils.Localize("FindingsFrom");
	}
	
	void Set(string textureName, CaseData caseData, string currentCountry, List<Reward> _rewards)
	{
		Set(currentCountry, _rewards);
		clueNotFound = false;
				
		isClue = true;
		// Progress counts found clues from 1, so Progress 3 reads clues[2]; Progress must be at
		// least 1 here.
		clue = DatabaseAsset<ClueData>.Get(caseData.clues[caseData.Progress-1]);

		// For a case that IsSet, the clue shown is the one the current clue leads to.
		if(caseData.IsSet)
		{	
			clue = DatabaseAsset<ClueData>.Get(clue.leadsToClue);	
		}

		// Only argument 1 appears in the format, so Progress 3 gives "Clue 3/5".
		progress.text = string.Format("Clue {1}/5", Utils.Localize(caseData.title),caseData.Progress);	
		
		MonoSingleton<AssetBundleManager>.Instance.LoadBundle(string.Format("cluerewards/{0}",textureName.ToLower()),OnAssetLoaded);
	}
	
	void SetWithConfirm(string clueKey)
	{
		Set(clueKey, false);
	}

	void Set(string clueKey)
	{
		Set(clueKey, true);
	}

	/// <summary>
	/// Bare-clue setup: the empty reward list sends OpenBox straight to the clue animation, and pop
	/// chooses whether Next closes the layer at once (true, from SetClueRewardOnly) or asks to
	/// investigate (false, from SetClueRewardWithConfirm).
	/// </summary>
	void Set(string clueKey, bool pop)
	{
		Set(string.Empty, new List<Reward>());

		clue = DatabaseAsset<ClueData>.Get(clueKey);

		isClue = true;

		isClueOnly = true;
		popWhenDone = pop;

		progress.text = string.Empty;
		location.text = string.Empty;
		header.text = string.Empty;
		MonoSingleton<AssetBundleManager>.Instance.LoadBundle(string.Format("cluerewards/{0}",clue.Thumbnail),OnAssetLoaded);
	}

	void OnAssetLoaded(string bundleName, AssetBundle bundle)
	{
		// Takes the first Texture in the bundle, so the bundle must hold at least one.
		var t = bundle.LoadAllAssets<Texture>()[0];

		SetTexture(t);
		
	}

	void SetTexture(Texture t)
	{
		texture.mainTexture = t;
		// Free aspect lets MakePixelPerfect size the widget to the texture's native size; locking
		// aspect to height and then setting height 400 scales the width with it, so an 800x600
		// texture ends at about 533x400.
		texture.keepAspectRatio = UIWidget.AspectRatioSource.Free;
		texture.MakePixelPerfect();
		texture.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
		texture.height = 400;
	}
	
	void SetMonster(MonsterData data, string currentCountry, List<Reward> _rewards)
	{
		Set(currentCountry, _rewards);
		
		isMonster = true;
		mData = data;

		location.text = mData.name;
		header.text = Utils.Localize("MonsterFound");
		
		Messenger.Broadcast(string.Format("MonsterFound_{0}", data.key));	
		Messenger.Broadcast("FoundClue");
	}

	public void OpenBox()
	{
		// Disabling the collider stops further taps on the box; Next drives the rest of the
		// sequence.
		box.GetComponent<BoxCollider>().enabled = false;
		
		if(rewards == null || rewards.Count == 0)
		{
			if(isMonster)
			{
				ShowMonster();
			}
			else
			{
				box.state.SetAnimation(0,"tap_clue",false);
				box.state.Event += BoxEvent;
				// Once the one-shot animation ends, the Complete handler switches the box to a
				// looping idle.
				box.state.Complete += delegate(Spine.AnimationState state, int trackIndex, int loopCount) 
				{
					box.state.SetAnimation(0,"clue_idle",true);
				};

				wasClue = true;
			}
		}
		else
		{
			// Rewards are shown in list order, each removed from the front as it is shown.
			rewardCard.Set(rewards[0],1);
			rewards.RemoveAt(0);
				
			box.state.SetAnimation(0,"tap",false);
			box.state.Event += BoxEvent;
			box.state.Complete += delegate(Spine.AnimationState state, int trackIndex, int loopCount) 
			{
				box.state.SetAnimation(0,"card_idle",true);
			};
		}
		
		if(isClue)
		{
			if(clue != null)
			{
				// Sent on opening for any clue setup, even when rewards are shown before the clue.
				Messenger.Broadcast(string.Format("ClueFound_{0}", clue.key));
			}
		}
	}
	
	void BoxEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		if (e.Data.Name == "appear")
		{		
			// "tap" and "tapNext" reveal a reward card; any other animation raising "appear" is
			// the clue reveal.
			if(state.GetCurrent(0).Animation.Name == "tap" || state.GetCurrent(0).Animation.Name == "tapNext")
			{
                rewardCard.gameObject.SetActive(true);
				
				// A plain reward list (no monster, no clue) ends with this card, so the flag makes
				// the next Next close the layer and broadcast FailedClue.
				if(rewards.Count == 0 && ! isMonster && !isClue)
				{
					clueNotFound = true;	
				}
				
				nextButton.gameObject.SetActive(true);
			}
			else
			{

				// Bare clues keep their labels empty; case clues switch to "NewClue" and the
				// progress count.
				if (!isClueOnly)
				{
					location.text = Utils.Localize("NewClue");

					progress.gameObject.SetActive(true);
					header.gameObject.SetActive(false);
				}

				nextButton.gameObject.SetActive(true);
				
				rewardCard.gameObject.SetActive(false);
				texture.gameObject.SetActive(true);

				clueNotFound = false;
			}
		}
		else if(e.Data.Name == "particle")
		{
			Messenger.Broadcast("StopSparkleIdle");
			Messenger.Broadcast<Vector3>("SparkleBurst",Vector3.up * 175);
			Messenger.Broadcast("UnwrapRoom");
		}
	}
	
	public void Next()
	{
		// After the clue has been revealed, Next ends the screen instead of opening the box again.
		if (wasClue)
		{
			if (isClueOnly && popWhenDone)
			{
				UIElement.PopLayer();
			} 
			else
			{
				// Tells ClosedConfirm whether the popup closed after the player accepted or after
				// a dismissal.
				acceptedInvestigate = false;

				ConfirmInfo confirm = new ConfirmInfo
				{
					title = Utils.Localize("ConfirmInspectClue"),
					desc = string.Format(Utils.Localize("ConfirmInspectClueDesc"), Utils.Localize(clue.Title)),
					callback = delegate
					{
						acceptedInvestigate = true;

						if (! Messenger.IsTableClean)
						{
							Messenger.RemoveListener("ClosedConfirm", ClosedConfirm);
						}

						UIElement.PopLayer();

						Messenger.Broadcast("AcceptInvestigate");
					}
				};

				Messenger.Broadcast("AddGoal", clue.investigateGoal);
				Messenger.Broadcast("ConfirmPopup", confirm);
				
				// Registered after the popup is requested; the accept callback and ClosedConfirm
				// each remove it again.
				Messenger.AddListener("ClosedConfirm", ClosedConfirm);
			}
			
			return;
		}

		if (clueNotFound)
		{
			UIElement.PopLayer();
			Messenger.Broadcast("FailedClue");
			return;
		}
		
		// After the monster is shown, Next cancels the investigation and closes.
		if (sawMonster)
		{
			Messenger.Broadcast("CancelInvestigate");
			UIElement.PopLayer();
			return;
		}
		
		rewardCard.gameObject.SetActive(false);
		nextButton.gameObject.SetActive(false);

		// Furniture cards are reported as bought when the player moves past them.
		if (rewardCard.Type == "furniture")
		{
			Messenger.Broadcast("ItemBought", rewardCard.Key);
		}

		// Reset rebuilds the box's skeleton and animation state, which is why BoxEvent is attached
		// again at the end of this method.
		box.Reset();
		
		if(rewards.Count > 0)
		{
			rewardCard.Set(rewards[0],1);
			rewards.RemoveAt(0);
			
			box.state.SetAnimation(0,"tap",false);
			box.state.Complete += delegate(Spine.AnimationState state, int trackIndex, int loopCount) 
			{
				box.state.SetAnimation(0,"card_idle",true);
			};
		}
		else if(isMonster)
		{
			ShowMonster();
		}
		else if(isClue)
		{
			box.state.SetAnimation(0,"tap_clue",false);
			box.state.Complete += delegate(Spine.AnimationState state, int trackIndex, int loopCount) 
			{
				box.state.SetAnimation(0,"clue_idle",true);
			};
			
			wasClue = true;
		}
		else
		{
			// Nothing is left to show, so the layer closes.
			UIElement.PopLayer();
		}
			
		box.state.Event += BoxEvent;
	}
	
	void ClosedConfirm()
	{
		// A close that follows an accept is ignored, since the callback has already removed the
		// listener and popped the layer.
		if (! acceptedInvestigate)
		{
			if (! Messenger.IsTableClean)
			{
				Messenger.RemoveListener("ClosedConfirm", ClosedConfirm);
			}

			Messenger.Broadcast("CancelInvestigate");
			UIElement.PopLayer();
		}
	}
	
	void ShowMonster()
	{
		box.gameObject.SetActive(false);
		monster.gameObject.SetActive(true);
		
		// Clearing AnimationName and swapping skeletonDataAsset before Reset rebuilds the monster
		// from this monster's skeleton data.
		monster.AnimationName = null;
		monster.skeletonDataAsset = mData.skeleton;
		monster.Reset();
		
		Utils.SetAnimationBySuffix(monster, "wave", true);	
		monster.skeleton.SetToSetupPose();
		
		location.text = mData.name;
		header.text = Utils.Localize("MonsterFound");
		// Makes the next Next cancel the investigation and close.
		sawMonster = true;
		
		Messenger.Broadcast("MonsterFoundRewardOpened");
	}
}
