/*
 * Runs the home-scene tutorial chain. Start registers message handlers and notes whether the
 * chain's last tutorial is already done. Once the scene finishes loading, StartForReal queues each
 * unfinished tutorial in chain order, starts the FSMs and then queues by level. FinishFSM keeps
 * the last-tutorial flag current for the IsLastTutorialComplete handler.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class TutorialActivator : FSMActivator{

	public List<FsmTemplate> startingChain;

	private bool isLastTutorialComplete;

	protected override void Start() {
		if (!HotelManager.isHome) return;
		Messenger.AddListener<bool>("IsLastTutorialComplete", IsLastTutorialComplete);
		// Last() throws if startingChain is empty, so the chain needs at least one template.
		if (Messenger.Request<bool, FsmTemplate>("IsTutorialComplete", startingChain.Last())) {
			isLastTutorialComplete = true;
		}
		Messenger.AddListener("SceneFinishedLoad", StartForReal);
		Messenger.AddListener<string>("GetCurrentTutorial", GetCurrentTutorial);
	}

	void StartForReal () {
		Load();
		foreach(FsmTemplate template in startingChain){
			if (!Messenger.Request<bool, FsmTemplate>("IsTutorialComplete", template)){
				Queue(new FSMTrigger(template));
			}
		}
		foreach(FSMTrigger fsm in FSMs){
			fsm.Start(this.queueMessage);
		}
		QueueByLevel();
	}

	protected override void FinishFSM (FSMTrigger trigger, bool didFail) {
		if (trigger.fsm == startingChain.Last()){
			isLastTutorialComplete = true;
		}
		base.FinishFSM(trigger, didFail);
	}

	private bool IsLastTutorialComplete () {
		return this.isLastTutorialComplete;
	}

	//needed because Find page is a homepage tutorial, but in it's own scene
	string GetCurrentTutorial () {
		if (control != null) {
			return control.FsmTemplate.name;
		} else {
			return string.Empty;
		}
	}

}
