/*
 * Walks a street guest to a fixed target and handles taps along the way. Enter prepares the guest
 * by street type, giving most lobby guests a callout and a lobby-upgrade listener and lure guests
 * a weighted lure cost. It then starts a two-leg walk that ends in ReachedDestination. A tap
 * hurries a lobby guest, while any other guest pauses for a gift drop or a speech bubble. Pausing
 * and resuming share the idling flag and a five-second watchdog, and a lobby upgrade sends
 * subscribed guests, ella excepted, to the street's right edge.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

namespace HotelMonsterState
{
	public class Walking : Base
	{
		IList<Vector3> path;
		int pathIndex = 0;
		bool idling = false;
		/// <summary>
		/// Set by the icon ShowCallout override so SpeechClose can bring the bubble back after the
		/// speech bubble closes.
		/// </summary>
		bool hasCallout = false;

		Transform monsterTransform;
		HotelMonster me;
		/// <summary>
		/// Animation speed saved by PauseWalking and restored by ResumeWalking when positive.
		/// </summary>
		float prevTimeScale;

		Sequence seq;

		Vector3 walkTarget;
		EventDelegate.Callback callback;
		bool horizontalFirst;

		int lureCost;
		/// <summary>
		/// Marks a lured guest, so Exit also removes the lobby-upgrade listener LureMonster added.
		/// </summary>
		bool lured = false;

		Coroutine idleCheckRoutine;
		Drop.Item drop;

		// Walks to x,y coords
		public Walking(Vector3 _target, bool _horizontalFirst = true, EventDelegate.Callback cb = null)
		{
			walkTarget = _target;
			callback = cb;
			horizontalFirst = _horizontalFirst;
		}

		public override void ShowCallout(HotelMonster monster, string icon, IconType type = IconType.Regular, string colour = "")
		{
			base.ShowCallout(monster, icon, type, colour);
			hasCallout = true;
		}

		public override void Enter(HotelMonster monster)
		{
			seq = DOTween.Sequence();

			me = monster;
			monsterTransform = monster.transform;
			monster.gameObject.layer = LayerMask.NameToLayer("Monster");

			monster.SetAnimation("walking", true);
			if (monster.streetType == StreetType.LOBBY)
			{
				// If it is a lobby guest, check them in and don't show callout so the monster is clickable from the start for the special event lobby guests
				if (monster.data.special)
					ShowCallout(monster, "Icon_exclamation");
				else if (monster.data.key != "doyle") // Doyle is a special case, no need to show check in bubble
					ShowCallout(monster, "Icon_bell_arrow");

				Messenger.AddListener("BeginLobbyUpgrade", StopCheckin);
			}
			else if (monster.streetType == StreetType.TERMINAL)
			{
				
			}
			else
			{
				if (monster.streetType == StreetType.LURE)
				{
					// Weighted pick: weights 0.5, 0.3, 0.2 and a roll of 0.65 first reach 0.8 at
					// index 1, so lureCost is 1; if the roll exceeds the weights' total, or
					// weights is null, lureCost keeps its value.
					float[] weights = Messenger.Request<float[]>("GetLureCostWeights");
					if (weights != null)
					{
						float rand = UnityEngine.Random.value;
						float accum = 0f;

						for (int i = 0; i < weights.Length; i++)
						{
							accum += weights[i];

							if (rand <= accum)
							{
								lureCost = i;
								break;
							}
						}
					}
				}

				monster.BloopCallout(false);
			}

			StartWalk(monster, walkTarget, callback, horizontalFirst);
			SetSortingOrderBasedOnState();

			Messenger.Broadcast("RefreshLobbyQueueLabel");
		}

		public void OnStoreOpen()
		{
			me.anim.enabled = false;
		}

		public void OnStoreClose()
		{
			me.anim.enabled = true;
		}

		public override void SetSortingOrderBasedOnState()
		{
			me.SetSortingOrder((int)(me.transform.position.y * -100));
		}

		public override void Exit(HotelMonster monster)
		{
			Messenger.AddListener("LobbyQueueFilled", monster.OnQueueFilled);
			Messenger.RemoveListener("LobbyQueueFilled", monster.OnQueueFilled);
			Messenger.Broadcast<HotelMonster>("StreetMonsterLeft", monster);

			// Only these guests subscribed to BeginLobbyUpgrade, in Enter or in LureMonster.
			if (monster.streetType == StreetType.LOBBY || (lured && monster.streetType == StreetType.CHECK_IN))
				Messenger.RemoveListener("BeginLobbyUpgrade", StopCheckin);
		}

		/// <summary>
		/// Each subscribed guest except ella unsubscribes, becomes a random street walker with a
		/// new quote and walks to the street's right edge at its current height.
		/// </summary>
		void StopCheckin()
		{
			if (me.data.key != "ella")
			{
				Messenger.RemoveListener("BeginLobbyUpgrade", StopCheckin);
				me.streetType = StreetType.RANDOM;
				me.SetRandomQuote();

				me.SetState(new Walking(new Vector3(Messenger.Request<float>("GetStreetRightEdge"), monsterTransform.position.y)));
			}
		}

		/// <summary>
		/// Same two-leg walk as Base.StartWalk, plus ReachedDestination after the callback.
		/// </summary>
		public override void StartWalk(HotelMonster monster, Vector3 target, EventDelegate.Callback callback, bool horizontalFirst)
		{
			monster.KillTween();
			monster.SetAnimation("walking", true);

			if (horizontalFirst)
			{
				WalkHorizontal(monster, target).OnComplete(() =>
				{
					WalkVertical(monster, target).OnComplete(() =>
					{
						monster.SetAnimation("idle", true);
						if (callback != null) callback();
						monster.ReachedDestination();
					});
				});
			}
			else
			{
				WalkVertical(monster, target).OnComplete(() =>
				{
					WalkHorizontal(monster, target).OnComplete(() =>
					{
						monster.SetAnimation("idle", true);
						if (callback != null) callback();
						monster.ReachedDestination();
					});
				});
			}
		}

		public override void Click(HotelMonster monster)
		{
			// A lobby guest stops and plays a surprise at four times speed, and MoveFaster
			// restarts the walk when it completes.
			if (me.streetType == StreetType.LOBBY)
			{
				me.KillTween();
				me.SetAnimation("surprise", false);
				me.anim.timeScale = 4;
				me.anim.state.Complete += MoveFaster;
			}
			else
			{
				Messenger.Broadcast<HotelMonster>("TappedStreetMonster", monster);

				bool droppingGift = false;
				// Check if we can gift
				if (monster.canGift)
				{
					// Only the first tap can roll for a gift, since canGift is cleared either way;
					// a chance of 0.25 drops on about one first tap in four.
					float chance = Messenger.Request<float, string>("GetFloatProperty", "StreetDropChance");

					if (UnityEngine.Random.value < chance)
                    {
						DropTable dropTable = Resources.Load<DropTable>("DropTables/Gift");
						drop = dropTable.Drop();
						PauseWalking();

						monster.anim.timeScale = 2;
						monster.SetAnimationChain("surprise", "walking");
						monster.anim.state.Complete += ResumePickpocket;
						monster.StartCoroutine(DropGift());
						droppingGift = true;
					}

					monster.canGift = false;
				}

				if (!droppingGift)
				{
					monster.OpenSpeechBubble(lureCost);
					PauseWalking();
				}
			}
			
			HideArrow(monster);
		}

		IEnumerator DropGift()
        {
			// Spawns the reward after a fixed delay; drop types other than soft and premium
			// currency give nothing, and drop is cleared either way.
			yield return new WaitForSeconds(0.7333f);

			if (drop != null)
            {
				switch (drop.type)
				{
					case RewardType.SoftCurrency:
						{
							int rewardSoft = GeneralUtils.CalculateReward("StreetMonsterSoft", 1);
							Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.SoftCurrency, rewardSoft, "Icon_soft_currency", me.gameObject);
						}
						break;

					case RewardType.Premium:
						{
							int rewardHard = GeneralUtils.CalculateReward("StreetMonsterHard", 1);
							Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatFlopCollect", FloatToUI.Type.HardCurrency, rewardHard, "Icon_hard_currency", me.gameObject);
						}
						break;
				}
			}

			drop = null;
		}

		void ResumePickpocket(Spine.AnimationState state, int trackIndex, int loopCount)
		{
			me.anim.state.Complete -= ResumePickpocket;
			ResumeWalking();
		}

		void PauseWalking()
		{
			// The idling flag keeps a second pause from overwriting prevTimeScale, and the
			// five-second watchdog restarts walking if nothing else does.
			if (!idling)
			{
				idling = true;
				if (me.walkTween != null)
					me.walkTween.Pause();
				prevTimeScale = me.anim.timeScale;

				me.SetAnimation("idle", true);
				if (idleCheckRoutine != null)
					me.StopCoroutine(idleCheckRoutine);
				idleCheckRoutine = me.StartCoroutine(DontIdleTooLong());
			}
		}

		IEnumerator DontIdleTooLong()
		{
			yield return new WaitForSeconds(5);
			ResumeWalking();
		}

		void ResumeWalking()
		{
			if (idling)
			{
				idling = false;
				if (me.walkTween != null)
					me.walkTween.Play();
				me.SetAnimation("walking", true);
				if (prevTimeScale > 0) me.anim.timeScale = prevTimeScale;
				// If this was running we want it to end instantly, as by the time we re-start walking we've already gone past the target destination
				if (idleCheckRoutine != null)
					me.StopCoroutine(idleCheckRoutine);
			}
		}

		/// <summary>
		/// Resumes toward the original target from wherever the guest stopped, at speed 3.
		/// </summary>
		void MoveFaster(Spine.AnimationState state, int track, int index)
		{
			me.anim.state.Complete -= MoveFaster;
			me.WalkSpeed = 3;
			StartWalk(me, walkTarget, callback, horizontalFirst);
		}

		public override void SpeechClose(HotelMonster monster)
		{
			ResumeWalking();
			Messenger.Broadcast("MonsterThoughtClosed");
			
			if (hasCallout)
				ShowCallout(monster);
		}

		public override void Lure(HotelMonster monster)
		{
			LureMonster();
		}

		/// <summary>
		/// Turns the guest into a slower check-in guest and broadcasts for it to walk to the lobby;
		/// lured lets Exit drop the listener.
		/// </summary>
		void LureMonster()
		{
			me.SpeechClick();
			me.streetType = StreetType.CHECK_IN;
			me.WalkSpeed = 1.5f;
			
			// Listen to lobby starting upgrade, so that they stop checking in
			Messenger.AddListener("BeginLobbyUpgrade", StopCheckin);
			lured = true;
			Messenger.Broadcast<HotelMonster>("WalkToLobby", me);
			Messenger.Broadcast("MonsterLured");
		}

		/// <summary>
		/// Named Arrow so HideArrow, which every tap calls, can find and destroy it.
		/// </summary>
		public override void ShowArrow(HotelMonster monster)
		{
			GameObject arrowPrefab = Resources.Load("MonsterArrow") as GameObject;
			GameObject arrow = GameObject.Instantiate(arrowPrefab);
			arrow.transform.SetParent(monster.transform);
			arrow.transform.localPosition = new Vector3(0, 2, 0);
			arrow.name = "Arrow";
		}

		
	} // class
} // namespace
