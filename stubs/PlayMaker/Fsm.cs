// Stand-in for PlayMaker's state machine: Fsm (states, transitions, variables, events), FsmState, FsmTransition and FsmStateAction.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class FsmTransition
	{
		public string EventName { get; set; }

		public string ToState { get; set; }

		public FsmTransition()
		{
		}

		public FsmTransition(string eventName, string toState)
		{
			EventName = eventName;
			ToState = toState;
		}
	}

	public class FsmState
	{
		public string Name { get; set; }

		public FsmStateAction[] Actions { get; set; } = new FsmStateAction[0];

		public FsmTransition[] Transitions { get; set; } = new FsmTransition[0];

		public FsmState()
		{
		}

		public FsmState(string name, FsmStateAction[] actions, params FsmTransition[] transitions)
		{
			Name = name;
			Actions = actions ?? new FsmStateAction[0];
			Transitions = transitions;
		}
	}

	// Not abstract, so that a template's action list can be filled from data (each item names its action type).
	public class FsmStateAction
	{
		[NonSerialized]
		Fsm fsm;
		[NonSerialized]
		GameObject owner;
		[NonSerialized]
		bool finished;

		public Fsm Fsm
		{
			get { return fsm; }
		}

		public GameObject Owner
		{
			get { return owner; }
		}

		public bool Finished
		{
			get { return finished; }
		}

		public virtual void Reset()
		{
		}

		public virtual void OnEnter()
		{
		}

		public virtual void OnUpdate()
		{
		}

		public virtual void OnLateUpdate()
		{
		}

		public virtual void OnExit()
		{
		}

		public virtual string ErrorCheck()
		{
			return null;
		}

		public void Finish()
		{
			finished = true;
		}

		internal void Init(Fsm fsm, GameObject owner)
		{
			this.fsm = fsm;
			this.owner = owner;
		}

		internal void Begin()
		{
			finished = false;
		}

		internal FsmStateAction Copy()
		{
			return (FsmStateAction)MemberwiseClone();
		}
	}

	public class Fsm
	{
		const string FinishedEvent = "FINISHED";

		public string Name { get; set; }

		// Name of the state to start in; the first state when empty.
		public string StartState { get; set; }

		public FsmState[] States { get; set; } = new FsmState[0];

		// Transitions that apply whatever the active state.
		public FsmTransition[] GlobalTransitions { get; set; } = new FsmTransition[0];

		public FsmVariables Variables { get; set; } = new FsmVariables();

		[NonSerialized]
		MonoBehaviour owner;
		[NonSerialized]
		FsmState activeState;
		[NonSerialized]
		FsmState previousActiveState;
		[NonSerialized]
		bool running;
		[NonSerialized]
		bool finished;
		[NonSerialized]
		bool exiting;
		[NonSerialized]
		bool finishedSent;
		[NonSerialized]
		int entries;

		public FsmState ActiveState
		{
			get { return activeState; }
		}

		public string ActiveStateName
		{
			get { return activeState == null ? string.Empty : activeState.Name; }
		}

		public FsmState PreviousActiveState
		{
			get { return previousActiveState; }
		}

		// True once the FSM has reached a state with no transitions and all its actions have finished.
		public bool Finished
		{
			get { return finished; }
		}

		GameObject OwnerObject
		{
			get { return owner ? owner.gameObject : null; }
		}

		public void Start()
		{
			if (running)
				return;
			FsmState start = null;
			foreach (FsmState s in States ?? new FsmState[0])
			{
				if (s != null && (start == null && string.IsNullOrEmpty(StartState) || s.Name == StartState))
				{
					start = s;
					if (!string.IsNullOrEmpty(StartState))
						break;
				}
			}
			if (start == null)
			{
				Debug.LogWarning("PlayMaker: FSM " + Name + " has no start state");
				return;
			}
			// Actions put straight into a running copy (not through a template) get bound here.
			foreach (FsmState s in States)
			{
				foreach (FsmStateAction a in s == null || s.Actions == null ? new FsmStateAction[0] : s.Actions)
				{
					if (a != null && a.Fsm != this)
					{
						a.Init(this, OwnerObject);
						BindFields(a);
					}
				}
			}
			running = true;
			finished = false;
			previousActiveState = null;
			EnterState(start);
		}

		// Leaves the active state (its actions' OnExit) without finishing.
		internal void Stop()
		{
			if (!running)
				return;
			ExitState();
			running = false;
			activeState = null;
		}

		internal bool Running
		{
			get { return running; }
		}

		public void Event(FsmEvent fsmEvent)
		{
			if (fsmEvent != null)
				Event(fsmEvent.Name);
		}

		public void Event(string eventName)
		{
			if (!running || exiting || activeState == null || string.IsNullOrEmpty(eventName))
				return;
			FsmTransition t = FindTransition(activeState.Transitions, eventName) ?? FindTransition(GlobalTransitions, eventName);
			if (t == null)
				return;
			FsmState to = FindState(t.ToState);
			if (to == null)
			{
				Debug.LogWarning("PlayMaker: FSM " + Name + " has no state " + t.ToState);
				return;
			}
			ExitState();
			previousActiveState = activeState;
			EnterState(to);
		}

		public FsmGameObject GetFsmGameObject(string name)
		{
			return (FsmGameObject)(Variables.Find(typeof(FsmGameObject), name) ?? FsmVariables.GlobalVariables.Find(typeof(FsmGameObject), name));
		}

		public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
		{
			if (ownerDefault == null)
				return null;
			if (ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner)
				return OwnerObject;
			return ownerDefault.GameObject == null ? null : ownerDefault.GameObject.Value;
		}

		// This stand-in sends no delayed events, so there are none to drop.
		public void KillDelayedEvents()
		{
		}

		internal void Update()
		{
			RunActions(false);
		}

		internal void LateUpdate()
		{
			RunActions(true);
		}

		/// <summary>
		/// Actions here are driven only through OnUpdate and OnLateUpdate; PlayMaker actions also
		/// get OnFixedUpdate and OnGUI calls, which this stub neither declares nor makes.
		/// </summary>
		void RunActions(bool late)
		{
			if (!running || activeState == null)
				return;
			int entry = entries;
			foreach (FsmStateAction a in activeState.Actions)
			{
				if (entry != entries || !running)
					return;
				if (a == null || a.Finished)
					continue;
				if (late)
					a.OnLateUpdate();
				else
					a.OnUpdate();
			}
			if (entry == entries)
				CheckFinished();
		}

		void EnterState(FsmState state)
		{
			int entry = ++entries;
			activeState = state;
			finishedSent = false;
			foreach (FsmStateAction a in state.Actions)
			{
				if (a != null)
					a.Begin();
			}
			foreach (FsmStateAction a in state.Actions)
			{
				if (entry != entries || !running)
					return;
				if (a != null)
					a.OnEnter();
			}
			if (entry == entries)
				CheckFinished();
		}

		void ExitState()
		{
			if (activeState == null)
				return;
			exiting = true;
			try
			{
				foreach (FsmStateAction a in activeState.Actions)
				{
					if (a != null)
						a.OnExit();
				}
			}
			finally
			{
				exiting = false;
			}
		}

		// When every action of the state has finished: FINISHED moves on if a transition takes it; a state with no transitions ends the FSM.
		void CheckFinished()
		{
			if (!running || finishedSent || activeState == null)
				return;
			foreach (FsmStateAction a in activeState.Actions)
			{
				if (a != null && !a.Finished)
					return;
			}
			finishedSent = true;
			FsmState state = activeState;
			Event(FinishedEvent);
			if (activeState != state || !running)
				return;
			if (state.Transitions == null || state.Transitions.Length == 0)
			{
				ExitState();
				previousActiveState = state;
				activeState = null;
				running = false;
				finished = true;
			}
		}

		FsmState FindState(string name)
		{
			foreach (FsmState s in States)
			{
				if (s != null && s.Name == name)
					return s;
			}
			return null;
		}

		static FsmTransition FindTransition(FsmTransition[] list, string eventName)
		{
			if (list == null)
				return null;
			foreach (FsmTransition t in list)
			{
				if (t != null && t.EventName == eventName)
					return t;
			}
			return null;
		}

		// A running copy for one owner: fresh actions and variables, each action's variable fields bound by name.
		internal Fsm Copy(MonoBehaviour owner)
		{
			Fsm c = new Fsm();
			c.owner = owner;
			c.Name = Name;
			c.StartState = StartState;
			c.GlobalTransitions = GlobalTransitions ?? new FsmTransition[0];
			c.Variables = (Variables ?? new FsmVariables()).Copy();
			List<FsmState> states = new List<FsmState>();
			foreach (FsmState s in States ?? new FsmState[0])
			{
				if (s == null)
					continue;
				FsmState cs = new FsmState();
				cs.Name = s.Name;
				cs.Transitions = s.Transitions ?? new FsmTransition[0];
				List<FsmStateAction> actions = new List<FsmStateAction>();
				foreach (FsmStateAction a in s.Actions ?? new FsmStateAction[0])
				{
					if (a == null)
						continue;
					FsmStateAction ca = a.Copy();
					ca.Init(c, owner ? owner.gameObject : null);
					c.BindFields(ca);
					actions.Add(ca);
				}
				cs.Actions = actions.ToArray();
				states.Add(cs);
			}
			c.States = states.ToArray();
			return c;
		}

		// Gives each serialized variable field its own value (None when unset, as Unity's serializer never leaves them null) or the named FSM/global variable.
		void BindFields(FsmStateAction action)
		{
			for (Type t = action.GetType(); t != null && t != typeof(FsmStateAction); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
						continue;
					Type ft = f.FieldType;
					if (typeof(NamedVariable).IsAssignableFrom(ft))
						f.SetValue(action, Bind((NamedVariable)f.GetValue(action), ft));
					else if (ft.IsArray && typeof(NamedVariable).IsAssignableFrom(ft.GetElementType()))
					{
						Array src = (Array)f.GetValue(action);
						Array dst = Array.CreateInstance(ft.GetElementType(), src == null ? 0 : src.Length);
						for (int i = 0; i < dst.Length; i++)
							dst.SetValue(Bind((NamedVariable)src.GetValue(i), ft.GetElementType()), i);
						f.SetValue(action, dst);
					}
					else if (ft == typeof(FsmOwnerDefault))
					{
						FsmOwnerDefault src = (FsmOwnerDefault)f.GetValue(action);
						FsmOwnerDefault dst = new FsmOwnerDefault();
						if (src != null)
						{
							dst.OwnerOption = src.OwnerOption;
							dst.GameObject = (FsmGameObject)Bind(src.GameObject, typeof(FsmGameObject));
						}
						f.SetValue(action, dst);
					}
				}
			}
		}

		NamedVariable Bind(NamedVariable v, Type kind)
		{
			if (v == null)
			{
				NamedVariable none = (NamedVariable)Activator.CreateInstance(kind);
				none.UseVariable = true;
				return none;
			}
			if (!string.IsNullOrEmpty(v.Name))
			{
				NamedVariable shared = Variables.Find(kind, v.Name) ?? FsmVariables.GlobalVariables.Find(kind, v.Name);
				if (shared != null)
					return shared;
			}
			return v.Clone();
		}
	}
}
