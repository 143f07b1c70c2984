/*
 * Tracks which tutorials are complete as a bitmask saved under asset.saveKey, with each tutorial's
 * bit at its position in asset.tutorials. Awake numbers the tutorials. On each level load, the
 * complete and query handlers are registered and the mask is loaded, or created when nothing is
 * saved. Each change to the mask is written back through SetString followed by SaveData.
 */
using UnityEngine;
using System.Collections.Generic; //for List
using DisableLogging;

public class TutorialManager : MonoBehaviour{

	public TutorialAsset asset;
	private BitmaskString bitmask;

	private void Awake() {
		// Indices follow list order, so reordering or inserting entries in asset.tutorials changes
		// which saved bit belongs to which tutorial.
		int i = 0;
		foreach (TutorialData tut in asset.tutorials) {
			tut.index = i++;
		}
	}
	
	void OnLevelWasLoaded() {
		Messenger.AddListener<int>("CheatLevel", this.OnCheat);
		Messenger.AddListener<FsmTemplate>("CompleteTutorial", this.Complete);
		Messenger.AddListener<string>("CompleteTutorialName", this.CompleteName);
		Messenger.AddListener<bool, string>("IsTutorialNameComplete", this.IsCompleteName);
		Messenger.AddListener<bool, FsmTemplate>("IsTutorialComplete", this.IsComplete);
		Messenger.AddListener<FsmTemplate, string>("GetTutorialByName", this.GetTutorial);

		string s = Messenger.Request<string, string>("GetString", asset.saveKey);

		if (string.IsNullOrEmpty(s)) {
			this.bitmask = new BitmaskString(this.asset.tutorials.Count);
		} else {
			this.bitmask = new BitmaskString(s);
		}

		// For example, if MaxLength is 12 but there are 10 tutorials, the mask is cut to 10 and
		// saved at once.
		if (bitmask.MaxLength > this.asset.tutorials.Count) {
			//chop off any tutorials that are no longer used from the end
			bitmask.ChangeLength(this.asset.tutorials.Count);
			Messenger.Broadcast<string, string>("SetString", this.asset.saveKey, this.bitmask.Text);
			Messenger.Broadcast("SaveData");
		}
	}

	void OnCheat(int level) {
		foreach (TutorialData tut in asset.tutorials) {
			// The test is strictly below, so cheating to level 3 marks tutorials with levels such
			// as 1 and 2 done, but not those at level 3.
			if (tut.level < level) {
				bitmask.Set(tut.index, true);
			}
		}
		Messenger.Broadcast<string, string>("SetString", asset.saveKey, bitmask.Text);
		Messenger.Broadcast("SaveData");
	}

	//use CompleteTutorialName for tutorials in external scenes, doesn't need a reference to the fsm
	void CompleteName(string tutorialName) {
		// Every entry with a matching name is completed through Complete, which saves once per
		// call.
		foreach (TutorialData tut in asset.tutorials){
			if (tut.fsmName == tutorialName) {
				Complete(tut.Fsm);
			}
		}
	}

	void Complete(FsmTemplate fsm){
		foreach (TutorialData tut in asset.tutorials){
			if (tut.fsmName == fsm.name){
				this.bitmask.Set(tut.index, true);
				Messenger.Broadcast<string, string>("SetString", this.asset.saveKey, this.bitmask.Text);
				Messenger.Broadcast("SaveData");
				// Only the first entry with this name is set; an unknown name falls through to the
				// error log, and nothing is saved.
				return;
			}
		}
		DisableLogging.Logger.LogError("FSM " + fsm.name + " was not found in the Tutorial database");
	}

	bool IsCompleteName(string tutorialName) {
		foreach (TutorialData tut in asset.tutorials){
			if (tut.fsmName == tutorialName){
				return this.bitmask.IsSet(tut.index);
			}
		}
		DisableLogging.Logger.LogError("FSM " + tutorialName + " was not found in the Tutorial database");
		// Unknown names count as not complete.
		return false;
	}

	bool IsComplete(FsmTemplate fsm){
		return IsCompleteName(fsm.name);
	}

	FsmTemplate GetTutorial(string name) {
		foreach (TutorialData tut in asset.tutorials){
			if (tut.fsmName == name) {
				return tut.Fsm;
			}
		}
		return null;
	}

}
