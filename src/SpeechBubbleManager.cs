/*
 * Routes each "SpeechBubble" broadcast to a pool: every open bubble gets Click, and the first
 * inactive one in array order shows the new info. If all are open, the info is not shown.
 */
using UnityEngine;

public class SpeechBubbleManager : MonoBehaviour 
{
	public SpeechBubble[] speechBubbles;
	private bool isActive;
	
	void Start()
	{
		Messenger.AddListener<SpeechBubble.Info>("SpeechBubble", Activate);
	}
	
	void Activate(SpeechBubble.Info info)
	{
		bool activated = false;	
		foreach(SpeechBubble speech in speechBubbles)
		{
			if(speech.gameObject.activeInHierarchy)
			{
				speech.Click();
			}
			else if(!activated)
			{
				activated = true;
				speech.Activate(info);
			}
		}
	}
}
