// Stand-in for PlayMaker's FsmTemplate and PlayMakerGlobals: assets holding an FSM, and the global variables (loaded from Resources/PlayMakerGlobals).
using HutongGames.PlayMaker;
using UnityEngine;

public class FsmTemplate : ScriptableObject
{
	public Fsm fsm = new Fsm();
}

public class PlayMakerGlobals : ScriptableObject
{
	static PlayMakerGlobals s_Instance;

	public FsmVariables Variables { get; set; } = new FsmVariables();

	public static PlayMakerGlobals Instance
	{
		get
		{
			if (!s_Instance)
			{
				s_Instance = Resources.Load<PlayMakerGlobals>("PlayMakerGlobals");
				if (!s_Instance)
					s_Instance = CreateInstance<PlayMakerGlobals>();
			}
			return s_Instance;
		}
	}
}
