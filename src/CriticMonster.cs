/*
 * Runs the critic guest, who waits in a boat, checks into a room that meets four random check-in
 * requirements, and then works through three shuffled requests: clean, a meal and a repaint. Each
 * request is announced by a timed speech-bubble sequence whose callback starts the next step.
 * Completion handlers remove their letter from reqOrder and call Save, which writes progress as a
 * comma-separated string through Messenger; Load rebuilds the same state at start. On exit,
 * chained speed-based tweens walk the critic down the dock and back into the boat, where fresh
 * check-in requirements are rolled.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class CriticMonster : HotelMonster {
	public Transform boatAnchor, dockTop, dockMid, dockEnd;
	KitchenRoom kitchen;

	/// <summary>
	/// These lists hold localization keys, not text; each is localized when a comment is shown.
	/// </summary>
	List<string> checkoutHappyComments, checkoutSadComments,
	dirtyComments, housekeepingComments,
	hungryComments, kitchenComments,
	colourComments, paintedComments,
	checkinComments,
	wrongMealComments, wrongColourComments;

	MealData requestedMeal;
	PaintColourData requestedPaintColour;

	void Awake(){
		// Each list collects every scene localization key containing the prefix, so adding a key
		// with a matching prefix adds a comment variant.
		checkinComments = Localization.sceneDictionary.Where(k => k.Key.Contains("CommentCriticCheckin")).Select(k => k.Key).ToList();
		checkoutHappyComments = Localization.sceneDictionary.Where(k => k.Key.Contains("CommentCriticCheckoutHappy")).Select(k => k.Key).ToList();
		checkoutSadComments = Localization.sceneDictionary.Where(k => k.Key.Contains("CommentCriticCheckoutSad")).Select(k => k.Key).ToList();
		dirtyComments = Localization.sceneDictionary.Where(k => k.Key.Contains("CommentCriticDirty")).Select(k => k.Key).ToList();
		housekeepingComments = Localization.sceneDictionary.Where(k => k.Key.Contains("CommentCriticHouseKeeping")).Select(k => k.Key).ToList();
		hungryComments = Localization.sceneDictionary.Where(k => k.Key.Contains("CommentCriticHungry")).Select(k => k.Key).ToList();
		kitchenComments = Localization.sceneDictionary.Where(k => k.Key.Contains("CommentCriticKitchen")).Select(k => k.Key).ToList();
		colourComments = Localization.sceneDictionary.Where(k => k.Key.Contains("CommentCriticColour")).Select(k => k.Key).ToList();
		paintedComments = Localization.sceneDictionary.Where(k => k.Key.Contains("CommentCriticPainted")).Select(k => k.Key).ToList();

		wrongMealComments = Localization.sceneDictionary.Where(k => k.Key.Contains("CommentCriticWrongMeal")).Select(k => k.Key).ToList();
		wrongColourComments = Localization.sceneDictionary.Where(k => k.Key.Contains("CommentCriticWrongColour")).Select(k => k.Key).ToList();

		// These listeners let other systems query the critic's room, requested meal, requested
		// colour and current request description without holding a reference.
		Messenger.AddListener<OccupiableRoom>("GetCriticRoom", GetCriticRoom);
		Messenger.AddListener<MealData>("GetCriticRequestedMeal", GetRequestedMeal);
		Messenger.AddListener<PaintColourData>("GetCriticRequestedPaintColour", GetRequestedColour);
		Messenger.AddListener<string>("GetCurrentCriticRequest", GetCurrentRequest);
	}

	void Start(){
		kitchen = Object.FindObjectOfType<KitchenRoom>();
		// The critic always uses one fixed monster database entry; Load runs last so the saved
		// state can override the boat position set here.
		data = DatabaseAsset<MonsterData>.Get("ella");
		SetSkeleton(data.skeleton);

		name = data.key;
		transform.parent = boatAnchor;
		WalkSpeed = 1f;
		streetType = streetType;
		canGift = true;
		sideCard = Messenger.Request<CriticGiftCard>("GetCriticSideCard");
		SetPersonality();

		SetAnimation("idle", true);
		Load();
	}

	/// <summary>
	/// Stops any pending comment sequence so its callback cannot reopen a request while the critic
	/// walks away.
	/// </summary>
	public override void ExitHotel(RealTimer rt){
		if(commentRoutine != null)
			StopCoroutine(commentRoutine);
		transform.parent = boatAnchor;
		streetType = StreetType.RANDOM;
		SetState(new HotelMonsterState.Idle());
		WalkToDock();
		GetComponent<Collider2D>().enabled = true;
	}

	void WalkToDock(){
		SetAnimation("walking", true);
		anim.skeleton.FlipX = false;
		// Kills any running walk tween so two tweens do not move the transform at once.
		walkTween.Kill(false);
		// SetSpeedBased makes WalkSpeed a speed in units per second rather than a duration; the
		// path runs dockTop, dockMid, dockEnd, then boatAnchor.
		DOTween.To(() => { return transform.position; }, p => { transform.position = p; }, dockTop.position, WalkSpeed).SetEase(Ease.Linear).SetSpeedBased()
			.OnComplete(WalkDownDock).OnUpdate(WalkTweenUpdate);
	}

	void WalkDownDock(){
		DOTween.To(() => { return transform.position; }, p => { transform.position = p; }, dockMid.position, WalkSpeed).SetEase(Ease.Linear).SetSpeedBased()
			.OnComplete(WalkAlongDock).OnUpdate(WalkTweenUpdate);
	}

	void WalkAlongDock(){
		DOTween.To(() => { return transform.position; }, p => { transform.position = p; }, dockEnd.position, WalkSpeed).SetEase(Ease.Linear).SetSpeedBased()
			.OnComplete(WalkOnBoat).OnUpdate(WalkTweenUpdate);
	}

	void WalkOnBoat(){
		// Fewer than two pending requests gives a happy comment. For example, with 3 still
		// pending, the sad list is used.
		if(RequestsRemaining < 2)
			CriticComment(Utils.Localize(Utils.GetRandom(checkoutHappyComments)));
		else
			CriticComment(Utils.Localize(Utils.GetRandom(checkoutSadComments)));

		// A fixed high sorting order keeps the critic drawn above the boat once it steps aboard.
		SetSortingOrder(2001);
		DOTween.To(() => { return transform.position; }, p => { transform.position = p; }, boatAnchor.position, WalkSpeed).SetEase(Ease.Linear).SetSpeedBased()
			.OnComplete(BackInBoat);
	}

	void BackInBoat(){
		SetState(new HotelMonsterState.InQueue());
		// Rolls new check-in requirements and saves, so the next visit starts from a fresh set.
		SetCheckinRequirements();
		SetSortingOrder(2001);
		RemoveTimer();
		inBoat = true;
	}

	void WalkTweenUpdate(){
		// Copies local y into local z so depth follows height. The sorting order is -100 times
		// world y, so y = 1.5 gives -150 and the lower figure draws in front.
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.y);
		SetSortingOrder((int)(transform.position.y * -100));
	}

	const int CRITIC_MESS = 3;
	const float COMMENT_SEQUENCE_DELAY = 3.15f;
	public bool InBoat { get { return inBoat; } }
	bool inBoat;
	Coroutine commentRoutine = null;

	List<char> reqOrder;
	/// <summary>
	/// Returns 0 while reqOrder is still null, which is the case before any check-in or load.
	/// </summary>
	public int RequestsRemaining { get { return (reqOrder != null) ? reqOrder.Count() : 0; } }
	CriticGiftCard sideCard;
	string currentRequest;

	string GetCurrentRequest(){ return currentRequest; }

	public override void ReachedDestination(){

	}

	void SetCheckinRequirements(){
		anim.skeleton.flipX = false;
		int playerLevel = Messenger.Request<int>("Get_Level");
		// Candidates are guest-tagged rooms unlocked at or below the player's level, excluding the
		// room1x1 key; one random index becomes the Room requirement's parameter.
		var roomIndexList = DatabaseAsset<RoomData>.Where(r => r.tag == "guest" && r.key != "room1x1" && r.LevelUnlocked <= playerLevel).Select(r => r.index).ToList();
		int roomIndex = Utils.GetRandom(roomIndexList);

		// Four requirements are always added; Load treats fewer than four restored entries as
		// invalid and rolls again.
		requirements.Clear();
		requirements.Add(DatabaseAsset<RequirementData>.Get("Room").Create(roomIndex));
		requirements.Add(DatabaseAsset<RequirementData>.Get("Theme").Create(RequirementData.NO_PARAM));
		requirements.Add(DatabaseAsset<RequirementData>.Get("Paint").Create(RequirementData.NO_PARAM));
		requirements.Add(DatabaseAsset<RequirementData>.Get("Clean").Create(RequirementData.NO_PARAM));

		Messenger.Broadcast("SetCriticButtonCheckin", requirements);
		Save();
	}

	public void Save(){
		StringBuilder sb = new StringBuilder();
		// The first field is 1 when the critic is in a room and 0 when in the boat; Load reads it
		// back with data[0] == "0".
		sb.AppendFormat("{0},", (hotelRoom == null ? 0 : 1));
		if(hotelRoom == null){
			foreach(RoomRequirements.Base req in requirements){
				// Each requirement takes four characters: a two-digit type index, then a two-digit
				// parameter. Parameters outside 0..99 are written as "-1". For example, type 3
				// with parameter 7 gives "0307".
				sb.Append(req.data.index.ToString("D2"));
				if(req.parameter >= 0 && req.parameter < 100){
					sb.Append(req.parameter.ToString("D2"));
				}else{
					sb.Append("-1");
				}
			}
		}else{
			// Checked-in layout: room name, timer stamp, a 0 placeholder, meal index or empty,
			// paint colour index, then one field per pending request letter. Every field ends with
			// a comma.
			sb.AppendFormat("{0},", hotelRoom.name);
			sb.AppendFormat("{0},", GetComponent<RealTimer>().TimeStamp);
			sb.AppendFormat("{0},", 0);
			sb.AppendFormat("{0},", requestedMeal != null ? requestedMeal.index.ToString() : string.Empty);
			sb.AppendFormat("{0},", requestedPaintColour.index);
			foreach(char c in reqOrder){
				sb.AppendFormat("{0},", c);
			}
		}

		Messenger.Broadcast("SetString", "CriticMonster", sb.ToString());
		Messenger.Broadcast("SaveData");
	}

	public void Load(){
		string critic = Messenger.Request<string, string>("GetString", "CriticMonster");
		if(!string.IsNullOrEmpty(critic)){
			string[] data = critic.Split(',');
			// The room case is found by looking up the saved GameObject name; if that object no
			// longer exists, the critic is sent back to the boat.
			inBoat = data[0] == "0";
			if(!inBoat){
				Messenger.Broadcast("CriticCheckin");
				GameObject tempBuildableRoom = GameObject.Find(data[1]);
				if(tempBuildableRoom){
					buildableRoom = tempBuildableRoom.GetComponent<BuildableRoom>();
					timeStamp = data[2];
					base.CheckInto(hotelRoom, false, null);
					requestsMade = hotelRoom.roomData.maxRequests;
					requestedMeal = string.IsNullOrEmpty(data[4]) ? null : DatabaseAsset<MealData>.Get(int.Parse(data[4]));
					requestedPaintColour = DatabaseAsset<PaintColourData>.Get(int.Parse(data[5]));
					reqOrder = new List<char>();
					// Fields 6 to 8 hold up to three request letters. The trailing comma leaves an
					// empty last field, which the length check skips.
					for(int i = 6; i < 9 && i < data.Count(); i++){
						if(data[i].Length > 0)
							reqOrder.Add(data[i][0]);
					}
					// Resumes at whichever request is first in the restored order, or broadcasts
					// completion if none are left.
					NextRequest();
				}else{
					BackInBoat();
				}
			}else{
				string reqs = data[1];
				SetState(new HotelMonsterState.InQueue());
				requirements.Clear();
				// Reads the four-character blocks written by Save. A "-1" parameter parses back as
				// -1.
				for(int i = 0; i < reqs.Length; i += 4){
					int typeIndex = int.Parse(reqs.Substring(i, 2));
					int param = int.Parse(reqs.Substring(i + 2, 2));
					RequirementData reqData = DatabaseAsset<RequirementData>.Get(typeIndex);
					RoomRequirements.Base req = reqData.Create(param);
					requirements.Add(req);
				}
				anim.skeleton.flipX = false;
				if(requirements.Count < 4)
					SetCheckinRequirements();
				Messenger.Broadcast("SetCriticButtonCheckin", requirements);
				SetSortingOrder(2001);
			}
		}else{
			BackInBoat();
		}
	}

	public override void CheckInto(OccupiableRoom room, bool shouldReward, HungerState hungerState){
		RemoveTimer();
		// The base check-in runs before requests are set up, because SetupRequests reads hotelRoom
		// to exclude its current paint colour.
		base.CheckInto(room, shouldReward, hungerState);
		inBoat = false;
		Messenger.Broadcast<Transform>("CloseSpeech", speechAnchor);
		requestsMade = room.roomData.maxRequests;
		SetupRequests();

		// The sequence has two entries, so NextRequest runs only after two delays of 3.15 seconds,
		// about 6.3 seconds in all.
		CommentMultiple(new string[]{ string.Empty, Utils.GetRandom(checkinComments) }, NextRequest);
		Messenger.Broadcast("CriticCheckin");
		Messenger.Broadcast("AwardCriticStars", 1);
		StartCoroutine(ShowNotification(Utils.Localize("CriticNotification_TaskCheckIn")));
	}

	void SetupRequests(){
		GiftBoxData box = GiftBoxAsset.GetCurrent();
		// The meal must be flagged for inclusion and match the rarity of the current gift box; the
		// colour must differ from the room's present colour, so the repaint is a real change.
		requestedMeal = Utils.GetRandom(DatabaseAsset<MealData>.Where(m => m.include && m.rarity == box.rarity).ToList());
		requestedPaintColour = Utils.GetRandom(DatabaseAsset<PaintColourData>.Where(c => c.key != (hotelRoom as HotelRoom).paintColour).ToList());
		reqOrder = new List<char>();
		reqOrder.Add('d');
		reqOrder.Add('m');
		reqOrder.Add('p');
		// Shuffling sets the order in which the three requests are made; NextRequest always takes
		// the first remaining letter.
		Utils.Shuffle(reqOrder);

		Save();
	}

	void NextRequest(){
		// Each handler removes its letter before its comment callback fires, so index 0 is the
		// next unfinished request.
		if(reqOrder.Count > 0){
			switch(reqOrder[0]){
			case 'd':
				CommentMultiple(new string[]{ Utils.GetRandom(dirtyComments) }, DirtyRoom); 
				currentRequest = "clean";
				break;
			case 'm':
				CommentMultiple(new string[]{ Utils.GetRandom(hungryComments) }, RequestMeal); 
				currentRequest = "deliver food to";
				break;
			case 'p':
				CommentMultiple(new string[]{ Utils.GetRandom(colourComments) }, RequestPaint); 
				currentRequest = "repaint";
				break;
			}
		}else{
			Messenger.Broadcast("CriticWaitToCheckout");
			Messenger.Broadcast("CriticRequestsComplete");
			Messenger.Broadcast<Transform>("CloseSpeech", speechAnchor);
		}
		Messenger.Broadcast("NextCriticRequest");
	}

	void DirtyRoom(){
		if(hotelRoom == null)
			return;
		// Mess is only raised to at least CRITIC_MESS (3), never lowered.
		if(hotelRoom.dirtiness < CRITIC_MESS)
			hotelRoom.SetMess(CRITIC_MESS);
		State.ForceRequest(this, HotelMonsterState.CheckedIn.Request.Clean, string.Empty);
		// Subscribes for the clean event; OnClean unsubscribes only when the cleaned room is the
		// critic's own.
		Messenger.AddListener<OccupiableRoom>("RoomCleaned", OnClean);
		Messenger.Broadcast("CriticRequestClean");
		ReshowButtons();
	}

	void OnClean(OccupiableRoom room){
		if(room == hotelRoom){
			Messenger.RemoveListener<OccupiableRoom>("RoomCleaned", OnClean);
			Messenger.Broadcast("CriticTaskComplete");
			Messenger.Broadcast("CriticRoomCleaned");
			Messenger.Broadcast("AwardCriticStars", 1);
			StartCoroutine(ShowNotification(Utils.Localize("CriticNotification_TaskClean")));
			CommentMultiple(new string[]{ Utils.GetRandom(housekeepingComments) }, NextRequest);
			reqOrder.Remove('d');
			Save();
		}
	}

	void RequestMeal(){
		ForceHungry(requestedMeal.icon);
		kitchenMenu = requestedMeal.category;
		Messenger.Broadcast("CriticRequestMeal", requestedMeal);
		// The listener is removed on any feeding of this room. After a wrong meal, RequestMeal
		// runs again and re-adds it.
		Messenger.AddListener<MealData, OccupiableRoom>("CriticFeed", OnFed);
		ReshowButtons();
	}

	void OnFed(MealData fedMeal, OccupiableRoom fedRoom){
		if(hotelRoom == fedRoom){
			Messenger.RemoveListener<MealData, OccupiableRoom>("CriticFeed", OnFed);
			if(fedMeal == requestedMeal){
				Messenger.Broadcast("CriticTaskComplete");
				Messenger.Broadcast("CriticFedRequestedMeal");
				Messenger.Broadcast("AwardCriticStars", 1);
				StartCoroutine(ShowNotification(Utils.Localize("CriticNotification_TaskFed")));
				CommentMultiple(new string[]{ Utils.GetRandom(kitchenComments) }, NextRequest);
				reqOrder.Remove('m');
				// Clearing the meal makes Save write an empty meal field, which Load restores as
				// null.
				requestedMeal = null;
				Save();
			}else{
				Messenger.Broadcast("Error");
				Messenger.Broadcast("CriticFedWrongMeal");
				CommentMultiple(new string[]{ Utils.GetRandom(wrongMealComments) }, RequestMeal);
			}
		}
	}

	void RequestPaint(){
		State.RequestPaint(this, requestedPaintColour.key);
		Messenger.Broadcast("CriticRequestPaint", requestedPaintColour);
	}

	public override void PaintRequestComplete(bool correctColour){
		if(correctColour){
			Messenger.Broadcast("CriticTaskComplete");
			Messenger.Broadcast("CriticPaintedRequestedColour");
			Messenger.Broadcast("AwardCriticStars", 1);
			StartCoroutine(ShowNotification(Utils.Localize("CriticNotification_TaskPaint")));
			CommentMultiple(new string[]{ Utils.GetRandom(paintedComments) }, NextRequest);
			reqOrder.Remove('p');
			Save();
		}else{
			Messenger.Broadcast("Error");
			// A wrong colour repeats the paint request after the complaint; reqOrder is left
			// unchanged.
			CommentMultiple(new string[]{ Utils.GetRandom(wrongColourComments) }, RequestPaint);
		}
	}

	IEnumerator ShowNotification(string title){
		// Polls each frame until the side card is hidden, so the notification does not overlap it.
		while(sideCard.gameObject.activeInHierarchy)
			yield return null;
		Messenger.Broadcast("ShowCriticNotification", title, Utils.Localize("CriticNotification_TaskDesc"));
	}

	void CommentMultiple(string[] commentKeys, EventDelegate.Callback cb = null){
		// Only one sequence runs at a time. Starting a new one drops the old one's callback, so
		// the latest call decides the next step.
		if(commentRoutine != null)
			StopCoroutine(commentRoutine);
		commentRoutine = StartCoroutine(CommentSequence(commentKeys, cb));
	}

	IEnumerator CommentSequence(string[] commentKeys, EventDelegate.Callback cb){
		for(int i = 0; i < commentKeys.Length; i++){
			CriticComment(Utils.Localize(commentKeys[i]));
			// Each comment stays for 3.15 seconds, a little longer than the 3-second bubble time
			// in CriticComment.
			yield return new WaitForSeconds(COMMENT_SEQUENCE_DELAY);
		}
		cb();
	}

	void CriticComment(string comment){
		SpeechBubble.Info info = new SpeechBubble.Info();
		info.transform = speechAnchor;
		info.text = comment;
		info.time = 3f;
		info.lure = false;
		info.canDismiss = false;
		Messenger.Broadcast("SpeechBubble", info);
		// Hides the progress bar whenever the critic speaks.
		ActivateProgressBar(false);
	}

	public override void AcceptCheckOut(){
		base.AcceptCheckOut();
		// The all-complete broadcast is sent only if every request was finished before checkout.
		if(reqOrder.Count <= 0){
			Messenger.Broadcast("Criticrequirements_Complete");
		}
		if(commentRoutine != null)
			StopCoroutine(commentRoutine);
		Save();
		RemoveTimer();
	}

	public override void CheckOut(){ 
		base.CheckOut();
		Save();
		RemoveTimer();
	}

	void RemoveTimer(){
		RealTimer rt = gameObject.GetComponent<RealTimer>();
		// Clears the saved stamp and destroys the RealTimer component if there is one.
		timeStamp = string.Empty;
		if(rt != null){
			Destroy(rt);
		}
	}

	void ReshowButtons(){
		// layer check
		if(hotelRoom != null && UIElement.CurrentLayer == "HotelRoomSelect" && Messenger.Request<HotelRoom>("GetCurrentHotelRoom") == (HotelRoom)hotelRoom){
			Messenger.Broadcast("PopUILayer");
			hotelRoom.SelectRoom();
		}
	}

	OccupiableRoom GetCriticRoom(){ return hotelRoom; }
	MealData GetRequestedMeal(){ return requestedMeal; }
	PaintColourData GetRequestedColour(){ return requestedPaintColour; }

	public override void OpenSpeechBubble(int lureCost){
		
	}

	public virtual void Comment(string comment){
		
	}
}
