/*
 * Runs PlayMaker tutorial templates one at a time on this GameObject. Each FSMTrigger either waits
 * for its own activation message and passes itself back on queueMessage, or, with no activation
 * message, is checked against player or lobby level, XP and soft currency whenever these change. A
 * queued trigger runs only once its prerequisite tutorials are complete. Running it locks the
 * dialogue manager, drives the template to its end and reports completion unless it failed. The
 * queue is saved under saveKey as comma-separated template names and restored in Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class FSMActivator : MonoBehaviour 
{	
	[System.Serializable]
	public class FSMTrigger
	{
		public string name;
		public string activateMessage;
		public LevelType levelType;
		public int level;
		public int xp;
		public int softCurrency;
		public bool canFail;
		public bool startOnBaseUI;
		public List<string> parameters;
		public List<FsmTemplate> prerequisites;
		public FsmTemplate fsm;
		public bool shouldSave = true;
		
		private string queueMessage;
		
		/// <summary>
		/// Leaves prerequisites null; Queue and DoQueue both check for null before reading it.
		/// </summary>
		public FSMTrigger(FsmTemplate f)
		{
			fsm = f;
		}
		
		public FSMTrigger()
		{
			parameters = new List<string>();
			prerequisites = new List<FsmTemplate>();
		}
			
		/// <summary>
		/// A trigger without a template subscribes to nothing; queueMess lets Queue hand this
		/// trigger back to the activator.
		/// </summary>
		public void Start(string queueMess)
		{
			if(fsm != null)
			{
				if(!string.IsNullOrEmpty(activateMessage))
				{
					Messenger.AddListener(activateMessage, Queue);
				}
				
				queueMessage = queueMess;
			}
		}
			
		private void Queue()
		{
			int l;
			switch(levelType)
			{
				case LevelType.PLAYER:
					l = Messenger.Request<int>("Get_Level");
					break;
				case LevelType.LOBBY:
					l = Messenger.Request<int>("Get_LobbyLevel");
					break;
				default:
					l = Messenger.Request<int>("Get_Level");
					break;
			}

			int x = Messenger.Request<int>("Get_XP");
			int s = Messenger.Request<int>("Get_SoftCurrency");
			
			// Level 0 skips every gate. Otherwise, a trigger with level 3 and xp 50 passes at
			// level 3 with 60 XP, as long as currency suffices.
			if((level == 0) || (l >= level && x >= xp && s >= softCurrency))
			{
				Messenger.Broadcast(queueMessage, this);
			}
		}
	}

	public string saveKey;
	public string queueMessage;
	public List<FSMTrigger> FSMs;
	
	/// <summary>
	/// The running trigger stays in queue until FinishFSM removes it.
	/// </summary>
	protected FSMTrigger next = null;	
	protected PlayMakerFSM control;
	private List<FSMTrigger> queue;
	private bool fsmActive;
	
	protected virtual void Awake() 
	{
		queue = new List<FSMTrigger>();

		Messenger.AddListener<FSMTrigger>(queueMessage, Queue);
		Messenger.AddListener("ClosedLevelUpWindow", QueueByLevel);
		Messenger.AddListener<int>("FinishLobbyUpgrade", QueueByLobbyLevel);
		Messenger.AddListener<int>("Set_XP", QueueByXP);
		Messenger.AddListener<int>("Set_SoftCurrency", QueueBySoft);
		Messenger.AddListener<bool>("GetFSMActive", GetFsmActive);
	}

    public bool GetFsmActive()
    {
        return fsmActive;
    }
	
	protected virtual void Start() 
	{
			Load();
		
			foreach(FSMTrigger t in FSMs)
			{
				t.Start(queueMessage);
			}

			// Runs after Load, so restored triggers sit earlier in the queue than newly qualified
			// ones.
			QueueByLevel();
			QueueByLobbyLevel(Messenger.Request<int>("Get_LobbyLevel"));
	}
	
	protected virtual void OnLevelWasLoaded()
	{
	}

	private void QueueByXP(int xp)
	{
		QueueByLevel();
	}

	private void QueueBySoft(int soft)
	{
		QueueByLevel();
		QueueByLobbyLevel(Messenger.Request<int>("Get_LobbyLevel"));
	}

	private void QueueByLobbyLevel(int lv)
	{
		int s = Messenger.Request<int>("Get_SoftCurrency");
		foreach(FSMTrigger f in FSMs)
		{
			// Covers only lobby triggers with a level gate and no activation message; any lobby
			// level at or above f.level passes.
			if(f.level > 0 && string.IsNullOrEmpty(f.activateMessage) && f.levelType == LevelType.LOBBY)
			{
				if(s >= f.softCurrency && lv >= f.level)
				{
					Queue(f);
				}
			}
		}
	}
	
	protected void QueueByLevel()	
	{
		int l = Messenger.Request<int>("Get_Level");
		int x = Messenger.Request<int>("Get_XP");
		int s = Messenger.Request<int>("Get_SoftCurrency");
		
		foreach(FSMTrigger f in FSMs)
		{
			if(f.level > 0 && string.IsNullOrEmpty(f.activateMessage) && f.levelType == LevelType.PLAYER)
			{
				// At exactly the required level, XP must also reach f.xp; above it, XP is ignored.
				// For level 5 and xp 100: level 5 with 80 XP waits, while level 5 with 120 XP or
				// level 6 with any XP queues if currency suffices.
				if(l == f.level && x >= f.xp)
				{
					if(s >= f.softCurrency)
					{
						Queue(f);
					}
				}
				else if(l > f.level)
				{
					if(s >= f.softCurrency)
					{
						Queue(f);
					}
				}
			}
		}
	}
	
	protected void Queue(FSMTrigger f)	
	{
		//Check for prerequisites
		if(f.prerequisites != null && f.prerequisites.Count > 0)
		{
			foreach(FsmTemplate e in f.prerequisites)
			{
				if(e != null && !Messenger.Request<bool, FsmTemplate>("IsTutorialComplete", e))
				{
					//Prevent protocols that have prerequisites to be queued as long as the tutorial hasn't been run through
					return;
				}
			}
		}
		
		// Repeated events or duplicate saved names add a trigger only once.
		if(!queue.Contains(f))
		{
			queue.Add(f);
		
			// While a template runs, new entries wait until DoTutorial calls DoQueue.
			if(!fsmActive)
			{
				DoQueue();
			}
		
			Save();
		}
	}
	
	private void DoQueue()
	{
		if(next == null)
		{	
			// Entries whose template is already complete, or whose prerequisites are not, are
			// skipped but left in the queue.
			for(int i = 0; i < queue.Count; i++)
			{
				FSMTrigger cur = queue[i];
				
				if(!Messenger.Request<bool, FsmTemplate>("IsTutorialComplete", cur.fsm))
				{
					bool invalid = false;
					if(cur.prerequisites != null)
					{
						foreach(FsmTemplate f in cur.prerequisites)
						{
							if(f != null && !Messenger.Request<bool, FsmTemplate>("IsTutorialComplete", f))
							{
								invalid = true;
								break;
							}
						}
					}
						
					if(!invalid)
					{
						next = cur;
	
						fsmActive = true;
						ActivateFSM();
						break;
					}
				}
			}
		}
	}
	
	protected virtual void ActivateFSM()
	{
		// DoNext is handed over as the callback that starts the run.
		Messenger.Request<bool, MonoBehaviour, EventDelegate.Callback>("LockDialogueManager", this, DoNext);
	}
	
	protected void DoNext()
	{
		// Unity's null check stops the coroutine from starting on a destroyed component.
		if(this != null)
		{
			StartCoroutine(DoTutorial(next));
		}
	}
	
	IEnumerator DoTutorial(FSMTrigger current)
	{
		// Saving stays disabled for the whole run and is re-enabled in FinishFSM.
		Messenger.Broadcast("DisableSaving");

		yield return StartCoroutine(StartFsm(current));

		// next is still set at this point; a trigger with canFail counts as failed when the state
		// before finishing was not Done.
		FinishFSM(current, next != null && next.canFail && control.Fsm.PreviousActiveState.Name != "Done");
		// FinishFSM has already cleared fsmActive and next, so DoQueue can start the next eligible
		// trigger.
		DoQueue();
		Save();
		yield break;
	}
	
	protected virtual void FinishFSM(FSMTrigger trigger, bool didFail)
	{
		Messenger.Broadcast("EnableSaving");
		Messenger.Broadcast<MonoBehaviour>("UnLockDialogueManager", this);
		
		Dictionary<string, string> dict = new Dictionary<string, string>
		{
			{ "Activator", gameObject.name },
			{ "Name", trigger.fsm.name }
		};
		Messenger.Broadcast<string, Dictionary<string, string>>("EndAnalyticEvent", "FSM", dict);
		
		fsmActive = false;
		next = null;
		queue.Remove(trigger);
		
		if(!didFail)
		{
			// A failed run is not marked complete, so its trigger can run again once queued again.
			Messenger.Broadcast<FsmTemplate>("CompleteTutorial", trigger.fsm);
		}
	}
		
	private IEnumerator StartFsm(FSMTrigger current)
	{
		if(control != null)
		{
			// Each run gets a fresh PlayMakerFSM component.
			Destroy(control);
		}

        // With startOnBaseUI, waits frame by frame until the base UI layer shows and the hotel
        // state is Init.
        while (current.startOnBaseUI && (!UIElement.OnBaseUILayer || Messenger.Request<HotelState>("GetCurrentState") != HotelState.Init))
		{
            yield return null;
		}
		
		control = gameObject.AddComponent<PlayMakerFSM>();
		control.SetFsmTemplate(current.fsm);
		DisableLogging.Logger.Log("FSM Started: " + current.fsm.name);
		
		Dictionary<string, string> dict = new Dictionary<string, string>
		{
			{ "Activator", gameObject.name },
			{ "FSM", current.fsm.name }
		};
		Messenger.Broadcast<string, Dictionary<string, string>, bool>("LogAnalyticEvent", "FSM", dict, true);
		
		while(!control.Fsm.Finished)
		{
			yield return null;
		}
	}
	
	private void Save()
	{
		StringBuilder sb = new StringBuilder();
		
		// The running trigger is written first, then the queue; names A and B give "A,B,", trimmed
		// below to "A,B".
		if(fsmActive && next.shouldSave)
		{
			sb.AppendFormat("{0},", next.fsm.name);
		}
		
		if(queue.Count > 0)
		{
			foreach(FSMTrigger f in queue)
			{
				if(f.shouldSave)
				{
					sb.AppendFormat("{0},", f.fsm.name);
				}
			}
		}

		if(sb.Length > 0)
		{
			sb.Length--;
		}
		
		Messenger.Broadcast<string, string>("SetString", saveKey, sb.ToString());
		Messenger.Broadcast("SaveData");
	}
	
	protected virtual void Load()
	{
		string list = Messenger.Request<string, string>("GetString", saveKey);
		
		// Each saved name maps back to a template; every trigger with that template and shouldSave
		// set is queued again.
		string[] saved = list.Split(',');
		
		foreach(string s in saved)
		{
			FsmTemplate f = Messenger.Request<FsmTemplate, string>("GetTutorialByName", s);
			if(f != null)
			{
				foreach(FSMTrigger g in FSMs)
				{
					if(g.fsm == f && g.shouldSave)
					{
						Queue(g);
					}
				}
			}
		}
	}
}
