// Stand-in for PlayMaker's PlayMakerFSM component: runs a copy of its FSM (or of its template) with the engine's frames.
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	[SerializeField]
	Fsm fsm = new Fsm();
	[SerializeField]
	FsmTemplate fsmTemplate;

	[System.NonSerialized]
	bool copied;
	[System.NonSerialized]
	bool startCalled;
	[System.NonSerialized]
	bool stoppedByDisable;

	public Fsm Fsm
	{
		get
		{
			Prepare();
			return fsm;
		}
	}

	public FsmTemplate FsmTemplate
	{
		get { return fsmTemplate; }
	}

	// Replaces the FSM with a copy of the template; an active FSM starts it at once.
	public void SetFsmTemplate(FsmTemplate template)
	{
		if (copied)
			fsm.Stop();
		fsmTemplate = template;
		if (!template)
			fsm = new Fsm();
		copied = false;
		Prepare();
		if (isActiveAndEnabled)
			fsm.Start();
	}

	public void SendEvent(string eventName)
	{
		Prepare();
		fsm.Event(eventName);
	}

	void Prepare()
	{
		if (copied)
			return;
		copied = true;
		Fsm source = fsmTemplate ? fsmTemplate.fsm : fsm;
		fsm = (source ?? new Fsm()).Copy(this);
		if (fsmTemplate && string.IsNullOrEmpty(fsm.Name))
			fsm.Name = fsmTemplate.name;
	}

	void OnEnable()
	{
		if (stoppedByDisable)
		{
			stoppedByDisable = false;
			fsm.Start();
		}
	}

	void Start()
	{
		startCalled = true;
		Prepare();
		if (!fsm.Running && !fsm.Finished)
			fsm.Start();
	}

	void Update()
	{
		fsm.Update();
	}

	void LateUpdate()
	{
		fsm.LateUpdate();
	}

	void OnDisable()
	{
		if (copied && fsm.Running)
		{
			fsm.Stop();
			stoppedByDisable = startCalled;
		}
	}

	void OnDestroy()
	{
		if (copied)
			fsm.Stop();
	}
}
