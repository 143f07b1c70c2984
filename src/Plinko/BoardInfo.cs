/*
 * Fills a fixed set of reward UI slots from a board's reward list, skipping null rewards so that
 * each slot gets the next real reward. Filling stops as soon as the rewards run out, leaving any
 * later slots unchanged.
 */
using System;
using Beebyte.Obfuscator;
using UnityEngine;

namespace Plinko
{	
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class BoardInfo : MonoBehaviour
	{
		public RewardInfo[] rewards;
		
		public void Set(BoardData board)
		{
			var i = board.rewards.GetEnumerator();
			
			var length = rewards.Length;
			for(int j = 0; j < length; j++)
			{
				var rew = rewards[j];
				Reward reward = null;
				
				// One enumerator is shared by all slots, so each slot resumes after the previous
				// reward; e.g. [A, null, B] gives slot 0 A and slot 1 B.
				while(i.MoveNext())
				{
					if(i.Current != null)
					{
						reward = i.Current;
						break;
					}
				}
				
				if(reward == null)
					break;
				
				rew.label.text = reward.parameter;				
				rew.score.text = reward.scoreTier.ToString();

				// An unknown type keeps the icon's previous sprite name.
				switch(reward.type)
				{
					case "Meal":
						rew.icon.spriteName = "Icon_dinner";
						break;

					case "Soap":
						rew.icon.spriteName = "Icon_soap";
						break;

					case "Token":
						rew.icon.spriteName = "icon_VIP_token";
						break;
						
					case "Premium":
						rew.icon.spriteName = "Icon_hard_currency";
						break;
				}
				
				rew.icon.MakePixelPerfect();
			}
		}
		
		[Serializable]
		public class RewardInfo
		{
			public UISprite icon;
			public UILabel label;
			public UILabel score;
		}
	}
}
