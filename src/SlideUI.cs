/*
 * Slide-in panels share one static stack, where each level is the list of panels opened by the
 * same message. Opening with a new message closes the top level's panels and pushes a new level,
 * while opening with the current message joins the top level. Pop messages close the top level,
 * discard further levels and replay the open tween of the new top level. The pop listeners are
 * registered once for all instances, and OnDestroy resets the shared state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(TweenPosition))]
public class SlideUI : McRibbable 
{
	public bool startOpen = true;
	public string openMessage;
	public string openMessage2;
	public bool deactivateOnClose;
	static Stack<List<SlideUI>> uiStack;
	/// <summary>
	/// Message that created the top level; it is null after a pop, so the next Open always pushes a
	/// new level.
	/// </summary>
	static string currentMessage = null;
	public static bool messagesAdded = false;

	protected virtual void Awake()
	{
		base.Awake();
		if(!string.IsNullOrEmpty(openMessage))
		{
			Messenger.AddListener(openMessage, OnOpen);
		}
			
		if(!string.IsNullOrEmpty(openMessage2))
		{
			Messenger.AddListener(openMessage2, OnOpen2);
		}
		// A null stack marks the first instance since a reset, so the shared pop listeners are
		// added only once.
		if(uiStack == null)
		{
			uiStack = new Stack<List<SlideUI>>();
			Messenger.AddListener("PopUI", OnPop);
			Messenger.AddListener("PopUITwice", OnPopTwice);
			Messenger.AddListener("PopUIThrice", OnPopThrice);
			Messenger.AddListener("PopUIBase", OnPopToBase);
		}

		if(!startOpen)
			Invoke("RepositionFromTween", 0.1f);
	}

	void OnLevelWasLoaded()
	{	
		if(!messagesAdded)
		{
			Messenger.AddListener("PopUI", OnPop);
			Messenger.AddListener("PopUITwice", OnPopTwice);
			Messenger.AddListener("PopUIThrice", OnPopThrice);
			Messenger.AddListener("PopUIBase", OnPopToBase);
			messagesAdded = true;
		}
		
		if(!string.IsNullOrEmpty(openMessage))
			Messenger.AddListener(openMessage, OnOpen);
		if(!string.IsNullOrEmpty(openMessage2))
			Messenger.AddListener(openMessage2, OnOpen2);
	}

	void OnDestroy()
	{
		// The reset happens only while levels remain; an empty stack is left for reuse.
		if(uiStack != null && uiStack.Count > 0)
		{
			uiStack.Clear();
			uiStack = null;
			currentMessage = null;
			messagesAdded = false;
		}
	}

	protected override void RepositionFromTween()
	{
		base.RepositionFromTween();
		if(deactivateOnClose)
			gameObject.SetActive(false);
	}

	static void OnPop()
	{
		PopLevel(1);
	}

	static void OnPopTwice()
	{
		PopLevel(2);
	}

	static void OnPopThrice()
	{
		PopLevel(3);
	}

	static void OnPopToBase()
	{
		PopLevel(-1);
	}

	static void PopLevel(int levels)
	{
		List<SlideUI> panels = null;
		if(uiStack.Count > 0)
		{
			panels = uiStack.Pop();
			foreach(var p in panels)
				p.OnClose();
		}

		if(levels < 0)
		{
			while(uiStack.Count > 0)
				uiStack.Pop();
		}
		else
		{
			// Starts at 1 because one level was already popped above: PopLevel(2) with three
			// levels leaves one, which is reopened below. Levels removed here are discarded
			// without OnClose.
			for(int i = 1; i < levels && uiStack.Count > 0; ++i)
				panels = uiStack.Pop();
		}
			

		if(uiStack.Count > 0)
		{			
			panels = uiStack.Peek();
			foreach(var p in panels)
			{
				p.gameObject.SetActive(true);
				p.tween.PlayForward();
			}
			//The 0 level panel was reopened, which closed all other levels
			Messenger.Broadcast<string>("PoppedUI", panels[0].openMessage);
		}

		//This pop opened the main panels, possibly with sub panels open on top of them
		//Inform other panels, like the character panel, that they can be opened
		if(uiStack.Count == 0)
			Messenger.Broadcast("PopUILevel1");

		currentMessage = null;
	}

	public void Pop()
	{
		OnPop();
	}

	public void PopTwice()
	{
		OnPopTwice();
	}

	public void PopThrice()
	{
		OnPopThrice();
	}

	public void PopToBase()
	{
		OnPopToBase();
	}

	public virtual void OnOpen()
	{
		Open(openMessage);
	}

	void Open(string msg)
	{
		if(currentMessage != msg)
		{
			if(uiStack.Count > 0)
			{
				var panels = uiStack.Peek();
				foreach(var p in panels)
					p.OnClose();
			}
			
			if(uiStack.Count == 0)
				Messenger.Broadcast("PushUILevel1");
			
			uiStack.Push(new List<SlideUI>() { this });
			currentMessage = msg;
		}
		else
		{
			// Same message as the top level, so this panel joins that level and later closes and
			// reopens with it.
			if(uiStack.Count > 0)
				uiStack.Peek().Add(this);
		}

		gameObject.SetActive(true);
		tween.PlayForward();
	}

	void OnOpen2()
	{
		Open(openMessage2);
	}

	protected virtual void OnClose()
	{
		tween.PlayReverse();
	}
}
