/*
 * Plays a two-character vacuum animation over each smog space the player clears, one space at a
 * time. ClearSmog queues the space and disables its collider. StartAnimation takes the head of the
 * queue when nothing is playing, moves here, hides the space's filler and currency, and starts
 * both skeletons. Kevin's skeleton drives the rest: its "smog_disappear" event hides the smog,
 * schedules the balloon pop, broadcasts the cleared width and awards XP when there is no balloon;
 * "sfx" events play the named sound; completion dequeues the space and starts the next one.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine;
using System.Linq;
using DarkTonic.MasterAudio;

public class SmogRemoval : MonoBehaviour 
{
	private const float BALLOON_DELAY = 1f;

	public SkeletonAnimation kevin;
	public SkeletonAnimation dave;
	private LockedGridSpace currentSmog;
	private List<LockedGridSpace> smogs;
	private bool playing;

	void Start()
	{
		Messenger.AddListener<LockedGridSpace> ("ClearSmog", ClearSmog);
		smogs = new List<LockedGridSpace> ();
	}

	void ClearSmog(LockedGridSpace smog)
	{
		smogs.Add (smog);

		// Disable the box collider so it can no longer be clicked.
		smog.GetComponent<BoxCollider2D> ().enabled = false;
		StartAnimation ();
	}

	/// <summary>
	/// Only one space animates at a time; a space queued while busy waits for AnimationComplete to
	/// start it.
	/// </summary>
	void StartAnimation()
	{
		if(smogs.Any () && currentSmog == null && smogs.Count > 0 && !playing)
		{
			playing = true;
			currentSmog = smogs.First ();

			kevin.Reset ();
			dave.Reset ();

			transform.position = currentSmog.transform.position;
			currentSmog.filler.gameObject.SetActive (false);
			currentSmog.currencyGrid.gameObject.SetActive (false);

			kevin.gameObject.SetActive (true);
			dave.gameObject.SetActive (true);

			kevin.AnimationName = "kevin_vacuum";
			dave.AnimationName = "dave_vacuum";

			kevin.state.Event += AnimationEvent;
			kevin.state.Complete += AnimationComplete;
		}
	}

	void AnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		kevin.gameObject.SetActive (false);
		dave.gameObject.SetActive (false);

		// Clears the busy state before the recursive call, so the next queued space can start; the
		// queue drains in order.
		smogs.Remove (currentSmog);
		currentSmog = null;
		playing = false;

		StartAnimation ();
	}

	void AnimationEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		if(e.Data.Name == "smog_disappear")
		{
			currentSmog.clouds.gameObject.SetActive(false);
			currentSmog.balloon.transform.GetChild(0).gameObject.SetActive(false);
			// The space runs its own PopBalloon after BALLOON_DELAY, one second.
			currentSmog.Invoke("PopBalloon", BALLOON_DELAY);

			Messenger.Broadcast<int>("ClearedSmog", currentSmog.width);

			// Spaces with a balloon get no XP at this point.
			if(!currentSmog.hasBalloon)
			{
				currentSmog.AwardXP();
			}
		}
		else if(e.Data.Name == "sfx")
		{
			MasterAudio.PlaySound(e.String);
		}
	}
}
