/*
 * Builds numRewards Reward objects by pairing entries of types and keys by index, broadcasts the
 * list as TutorialOverrideRewards and finishes.
 */
using System.Collections.Generic;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Override whatever rewards the player would have received with these")]
	[ActionCategory("Tutorial")]
	public class OverrideTravelRewards : FsmStateAction
	{
		public int numRewards;
		public string[] types;
		public string[] keys;

		public override void OnEnter()
		{
			List<Reward> rewards = new List<Reward>();

			// Both arrays need at least numRewards entries; zero broadcasts an empty list.
			for (int n = 0; n < numRewards; n++)
			{
				rewards.Add(new Reward(types[n], keys[n]));
			}

			Messenger.Broadcast("TutorialOverrideRewards", rewards);
			Finish();
		}
	}
}
