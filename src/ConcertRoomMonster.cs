/*
 * Drives one monster in a concert room: it plays Spine animations named after its skeleton, runs
 * its power when "Start{name}Power" arrives, then runs a RealTimer cooldown shown on a progress
 * bar. The power path is UsePower, then PowerAnimComplete, then FinishPower, then StartCooldown,
 * and the timer's end calls EndCooldownTimer. Across all monsters, the static ConcertRoom fields
 * multiplecooldowns, sleepiestMonster and recentMythicalNotification are shared to keep a single
 * consolidated local notification.
 */
using UnityEngine;
using System;
using System.Collections;
using Spine;
using System.Text;
using System.Linq;
using DG.Tweening;
using System.Collections.Generic;
using DisableLogging;

public class ConcertRoomMonster : MonoBehaviour {

	/// <summary>
	/// Shared by every instance to build animation names without allocating a new builder per call.
	/// </summary>
	static StringBuilder sb;
	public SkeletonAnimation anim;
	public ConcertRoom room;
	public MonsterData monsterData;
	public tk2dUIProgressBar cooldownBar;
	RealTimer cooldownTimer;
	List <GameObject> musicNotes;

	public RealTimer CooldownTimer {
		get {
			return cooldownTimer;
		}
	}

	void Awake () {
		if (sb == null) {
			sb = new StringBuilder ();
		}
	}

	void Start() {
		Messenger.AddListener(string.Format("Start{0}Power", name), UsePower);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener (string.Format ("Start{0}Power", name), UsePower);
	}

	public void SetAnimation (string animName, bool loop) {
		sb.Length = 0;
		// For a skeleton named "Dragon" and animName "idle_tired", this builds
		// "dragon_idle_tired".
		sb.AppendFormat ("{0}_{1}", monsterData.skeleton.name.ToLower (), animName);
		anim.AnimationName = null;
		anim.Reset ();
		anim.state.ClearTrack (0);
		anim.state.SetAnimation (0, sb.ToString (), loop);
		// A monster placed left of its parent's origin (negative local x) is mirrored.
		anim.skeleton.FlipX = transform.localPosition.x < 0;


	}

	public void StartCooldownN (int duration, bool sleepiest = false) {
		int cooldowns = ConcertRoom.multiplecooldowns;
		string localNotifSetting = Messenger.Request<string> ("Get_NotificationSetting");
		// A notification for this monster alone is scheduled when the setting is not "Default",
		// when no cooldown is running, or when exactly one remains and this is the sleepiest
		// monster being re-notified.
		if (localNotifSetting != "Default" || ConcertRoom.multiplecooldowns == 0 || (cooldowns == 1 && sleepiest)) {
			ConcertRoom.recentMythicalNotification = Messenger.Request<int,string,float,bool> ("ScheduleLocalNotification", string.Format (Utils.Localize ("NotificationMythicalCooldown"), monsterData.name), duration, true);
			ConcertRoom.sleepiestMonster = this;
			// A re-notification from EndCooldownTimer passes sleepiest = true, so it does not
			// count its cooldown twice.
			if (!sleepiest) {
				ConcertRoom.multiplecooldowns++;
			}
			StartCoroutine (UpdateBar ());
			return;
		}

		if (cooldowns > 0) {
			// Reads this monster's cooldownTimer too, so the timer must already exist;
			// StartCooldown creates it before calling here.
			double sleepiestRemaining = ConcertRoom.sleepiestMonster.cooldownTimer.Remaining.TotalSeconds;
			if (ConcertRoom.recentMythicalNotification != -1) {
				Messenger.Broadcast<int> ("UnscheduleLocalNotification", ConcertRoom.recentMythicalNotification);
			}

			// The consolidated notice fires when the longest cooldown ends. For example, if the
			// sleepiest monster has 120 s left and this one has 300 s, it is rescheduled for 300 s
			// and this monster becomes the sleepiest.
			if (sleepiestRemaining < cooldownTimer.Remaining.TotalSeconds || sleepiest) {
				ConcertRoom.recentMythicalNotification = Messenger.Request<int,string,float,bool> ("ScheduleLocalNotification", Utils.Localize ("NotificationConsolidateMythicals"), (int)cooldownTimer.Remaining.TotalSeconds, true);
				ConcertRoom.sleepiestMonster = this;
			} else {
				ConcertRoom.recentMythicalNotification = Messenger.Request<int,string,float,bool> ("ScheduleLocalNotification", Utils.Localize ("NotificationConsolidateMythicals"), (int)sleepiestRemaining, true);
			}

			if (!sleepiest) {
				ConcertRoom.multiplecooldowns++;
			}
		}
	}

	public void StartCooldown (string timestamp, int duration) {
		SetAnimation ("idle_tired", true);
		cooldownTimer = gameObject.AddComponent<RealTimer>();
		cooldownTimer.Initialize(TimeSpan.FromSeconds(duration), EndCooldownTimer, timestamp, false);
		StartCooldownN (duration, false);
		StartCoroutine (UpdateBar());
	}

	public void StartCooldownSimple (string timestamp, int duration) {
		SetAnimation ("idle_tired", true);
		cooldownTimer = gameObject.AddComponent<RealTimer>();
		cooldownTimer.Initialize(TimeSpan.FromSeconds(duration), EndCooldownTimer, timestamp, false);
		StartCoroutine (UpdateBar());
	}

	IEnumerator UpdateBar () 
	{
		cooldownBar.gameObject.SetActive (true);
		// Refreshes the bar every frame until the timer passes 100 percent; EndCooldownTimer hides
		// the bar.
		while (cooldownTimer.PercentElapsed <= 1) {
			cooldownBar.Value = cooldownTimer.PercentElapsed;
			yield return null;
		}
	}

	void EndCooldownTimer (RealTimer rt)
	{
		SetAnimation ("idle_ready", true);
		ConcertRoom.multiplecooldowns--;
		cooldownBar.gameObject.SetActive (false);
		// With one cooldown left, the remaining sleepiest monster gets its own named notification
		// again. That call takes the first branch of StartCooldownN because the count is 1 and
		// sleepiest is true.
		if (ConcertRoom.multiplecooldowns == 1) {
			double remaining2 = ConcertRoom.sleepiestMonster.cooldownTimer.Remaining.TotalSeconds;
			ConcertRoom.sleepiestMonster.StartCooldownN ((int)remaining2, true);
		} else if (ConcertRoom.multiplecooldowns == 0) {
			Messenger.Broadcast<int>("UnscheduleLocalNotification", ConcertRoom.recentMythicalNotification);
		}
	}

	void UsePower () 
	{
		// Unity's overloaded equality reports a destroyed component as null, so a message reaching
		// a destroyed monster does nothing.
		if (this == null) {
			return;
		}
		// Focus offset is 0.4 to the facing side, with height 1.5 for "Pegasus" and 0.4 otherwise.
		Messenger.Broadcast <GameObject, Vector3> ("FocusScreenCamera", this.gameObject, new Vector3 (0.4f * (anim.skeleton.FlipX ? 1 : -1), name == "Pegasus" ? 1.5f : 0.4f, 0f));
		SetAnimation ("power", false);
		// The Complete handler removes itself when it runs, so each power gets one completion.
		anim.state.Complete += PowerAnimComplete;
		anim.state.Event += PowerAnimEvent;
		if(name == "Dragon") {
			StartCoroutine(SpencerPowerNotes());
		}
		Messenger.Broadcast<GameObject, Vector3, float, bool> ("SetCameraTarget", room.gameObject, Vector3.zero, 1f, false);
	}

	void PowerAnimEvent (Spine.AnimationState state, int trackIndex, Spine.Event e) 
	{
		DisableLogging.Logger.Log(e.Data.Name);
		DisableLogging.Logger.Log(state.GetCurrent(0).Time.ToString());
	}

	IEnumerator SpencerPowerNotes () 
	{
		musicNotes = new List<GameObject>();
		// Notes appear 5.5 s into the power; PowerAnimComplete reads musicNotes, so the power
		// animation is expected to outlast this wait.
		yield return new WaitForSeconds (5.5f);
		for (int i = 0; i < 3; i++) {
			GameObject note = (GameObject)Instantiate (Resources.Load<GameObject> ("MusicNote"));
			note.transform.position = GameObject.Find ("Sort/Dragon").transform.position;
			note.transform.localScale = Vector3.zero;
			note.GetComponent<tk2dSprite>().SetSprite(string.Format("musicNote{0}", i+1));
			// Three notes land at x offsets -0.5, 0 and 0.5, one unit above this monster, each
			// starting 0.5 s after the one before.
			note.transform.DOMove (transform.position + new Vector3(-0.5f + 0.5f * i, 1f, 0f), 1f, false).SetEase (Ease.InQuad).SetDelay (0.5f * i);
			note.transform.DOScale (0.5f, 1f).SetEase (Ease.InOutElastic).SetDelay (0.5f * i);
			musicNotes.Add (note);
		}
	}

	void PowerAnimComplete (Spine.AnimationState state, int trackIndex, int loopCount) {
		anim.state.Complete -= PowerAnimComplete;
		if (name == "Dragon") {
			BuildableServiceRoom[] serviceRooms = FindObjectsOfType<BuildableServiceRoom> ();
			IEnumerable<BuildableServiceRoom> resourceRooms = serviceRooms.Where (r => r.IsBuildingResource());
			if(resourceRooms.Any()) {
				// Sorting ascending by remaining seconds and taking Last picks the resource room
				// with the most time left.
				BuildableServiceRoom lastRoom = resourceRooms.OrderBy (b => (int)b.realTimer.Remaining.TotalSeconds).Last ();
				for (int i = musicNotes.Count - 1; i >= 0; i--) {
					GameObject note = musicNotes [i];
					note.transform.GetChild (1).gameObject.SetActive (note == musicNotes.Last ());
					Transform shownChild = note.transform.GetChild (1);
					Transform ring = note.transform.GetChild (0);
					// With three notes, note 2 waits 0.6 s and moves for 3.2 s, while note 0 waits
					// 0.8 s and moves for 3.6 s. The last note therefore arrives first and calls
					// FinishPower.
					Tweener doTween = note.transform.DOMove (lastRoom.transform.position, 3f + 0.2f * (musicNotes.Count - i)).SetEase (Ease.InOutQuad).SetDelay(0.5f + 0.1f * (musicNotes.Count - i)).OnComplete (() => {
						if (note == musicNotes.Last ()) {
							FinishPower ();
							Destroy (note.gameObject, 3f);
							shownChild.gameObject.SetActive (true);
							if (ring != null) ring.gameObject.SetActive (false);
						} else {
							Destroy (note.gameObject);
						}
					});
					tk2dSprite sprite = note.GetComponent<tk2dSprite>();
					// Fades over 0.1 s, timed to end as the move ends.
					DOTween.ToAlpha (() => sprite.color, ( Color c ) => sprite.color = c, 0f, 0.1f).SetDelay (0.5f + 0.1f * (musicNotes.Count - i) + doTween.Duration (true) - 0.1f);
					ring.SetParent (null);
					Destroy (ring.gameObject, 3f);
				}
				Messenger.Broadcast<GameObject, Vector3, float, bool>("SetCameraTarget", musicNotes.Last (), Vector3.zero, 1f, true);
			}else{
				foreach( GameObject note in musicNotes )
					Destroy(note);
				
			}
		} else {
			FinishPower ();
		}
	}

	void FinishPower ()
	{
		// Other listeners react to "Use{name}Power" before the cooldown starts; the cooldown
		// length comes from the "Cooldown_{name}" property.
		Messenger.Broadcast (string.Format("Use{0}Power", name));
		SetAnimation ("idle_tired", true);
		int duration = Messenger.Request<int,string> ("GetIntProperty", string.Format ("Cooldown_{0}", name));
		StartCooldown (DateTimeOffset.Now.ToString(), duration);
	}
}
