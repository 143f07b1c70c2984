/*
 * Tutorial entries pair a state machine template name with a level and a bit index; TutorialAsset
 * lists them with a save key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TutorialData
{
	public string fsmName;

	public int level;

	public int index;

	public int BitFlag
	{
		get
		{
			// Index 3 gives flag 8. Index must stay within 0 to 31 for a distinct int bit.
			return 1 << index;
		}
	}

	public FsmTemplate Fsm
	{
		get
		{
			// Loads the template from Resources on every access.
			return Resources.Load<FsmTemplate>(string.Format("Playmaker Templates/{0}", fsmName));
		}
	}
}
public class TutorialAsset : ScriptableObject
{
	public string saveKey;

	public List<TutorialData> tutorials;
}
