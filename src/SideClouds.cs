/*
 * Keeps the side clouds and the locked-space smog around the hotel grid in step with game
 * broadcasts. Awake caches the grid and the cloud sprites and subscribes to three messages. Start
 * waits for loading to end plus one second; if the smog-attack tutorial is complete, it shows the
 * object, removes clouds below the lowest locked row and raises the camera bounds. ActivateSmog
 * slides the locked root in with a squash-and-stretch, then pops each side cloud in one at a time
 * in random order, and broadcasts when the smog has rolled in. ShowCosts turns the lock prices
 * back on.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SideClouds : MonoBehaviour
{
	private HotelGrid hotelGrid;
	public Transform sideCloudsRoot;
	public Transform lockedRoot;

	private List<tk2dSprite> clouds;

	void Awake()
	{
		hotelGrid = GameObject.FindGameObjectWithTag ("HotelGrid").GetComponent<HotelGrid> ();
		// ToList gives a list that Reposition can shrink as faded clouds are destroyed.
		clouds = sideCloudsRoot.GetComponentsInChildren<tk2dSprite> ().ToList();

		Messenger.AddListener ("NewLowestCloudY", Reposition);
		Messenger.AddListener ("ActivateSmog", ActivateSmog);
		Messenger.AddListener ("ShowSmogCosts", ShowCosts);
	}

	IEnumerator Start()
	{
		while (HotelManager.isLoading)
		{
			yield return null;
		}

		yield return new WaitForSeconds(1f);

		if (Messenger.Request<bool, string>("IsTutorialNameComplete", "TutorialSmogAttack"))
		{
			gameObject.SetActive (true);
			Reposition ();
			LockedGridSpace.RaiseCameraBounds ();
		}
	}

	void Reposition()
	{
		// Node (0, lowestY) gives the world height of the lowest locked row; each cloud below it
		// fades to zero alpha over one second, then is dropped from the list and destroyed.
		int lowestY = LockedGridSpace.FindLowestY ();

		Vector3 lowestPos = hotelGrid.GetNodePosition (0, lowestY);

		IEnumerable<tk2dSprite> getOffScreen = clouds.Where (c => c.transform.position.y < lowestPos.y);
		
		foreach(tk2dSprite cloud in getOffScreen)
		{
			// A local per cloud so each fade callback acts on its own sprite.
			tk2dSprite c = cloud;
			DOTween.ToAlpha (() => c.color, a => c.color = a, 0, 1).OnComplete (() => {
				// Skips the cleanup if the sprite was already destroyed while it faded.
				if(c != null)
				{
					clouds.Remove(c);
					Destroy(c.gameObject);
				}
			});
		}
	}

	void ActivateSmog()
	{
		gameObject.SetActive (true);
		sideCloudsRoot.gameObject.SetActive (false);

		// pos is the resting spot: the root starts 30 units left of it, reaches pos+1 at 1.55s,
		// eases back to pos-2 at 1.75s and settles on pos at 1.88s, while its width squashes to
		// 0.5 and settles through 1.1 and 0.9 back to 1.
		Vector3 pos = lockedRoot.localPosition;
		lockedRoot.localPosition = pos + new Vector3 (-30, 0, 0);

		// The `true` argument includes inactive locks; their prices stay hidden until ShowCosts
		// runs.
		LockedGridSpace[] locks = lockedRoot.GetComponentsInChildren<LockedGridSpace> (true);
		foreach(LockedGridSpace l in locks)
		{
			l.ActivateCost(false);
		}

		Sequence seq = DOTween.Sequence ();
		seq.OnStart (() => {
			Messenger.Broadcast ("BigCloudStart");
		});

		float delay = 1.25f;
		seq.Insert (delay, DOTween.To (() => lockedRoot.localPosition, s => lockedRoot.localPosition = s, pos + new Vector3 (1, 0, 0), 0.3f).SetEase (Ease.InCubic));
		seq.InsertCallback (delay + 0.3f, () => {
			Messenger.Broadcast ("BigCloudEnd");
		});
		seq.Insert (delay + 0.3f, DOTween.To (() => lockedRoot.localScale, s => lockedRoot.localScale = s, new Vector3(0.5f, 1.1f, 1f), 0.13f).SetEase (Ease.Linear));
		seq.Insert (delay + 0.5f, DOTween.To (() => lockedRoot.localPosition, s => lockedRoot.localPosition = s, pos + new Vector3 (-2, 0, 0), 0.13f).SetEase (Ease.Linear));
		seq.Insert (delay + 0.5f, DOTween.To (() => lockedRoot.localScale, s => lockedRoot.localScale = s, new Vector3(1.1f, 1f, 1f), 0.13f).SetEase (Ease.OutCubic));
		seq.Insert (delay + 0.63f, DOTween.To (() => lockedRoot.localPosition, s => lockedRoot.localPosition = s, pos, 0.17f).SetEase (Ease.Linear));
		seq.Insert (delay + 0.63f, DOTween.To (() => lockedRoot.localScale, s => lockedRoot.localScale = s, new Vector3(0.9f, 1f, 1f), 0.17f).SetEase (Ease.InCubic));
		seq.Insert (delay + 0.8f, DOTween.To (() => lockedRoot.localScale, s => lockedRoot.localScale = s, new Vector3(1f, 1f, 1f), 0.17f).SetEase (Ease.Linear));
		seq.InsertCallback (delay + 0.97f, () => {
			sideCloudsRoot.gameObject.SetActive(true);
		});

		// Each cloud starts at zero scale and pops in 0.1s after the previous one, beginning at
		// 2.22s; with five clouds, the last starts at 2.62s and finishes at 2.87s.
		float timeBetweenEach = 0.1f;
		tk2dBaseSprite[] r = sideCloudsRoot.GetComponentsInChildren<tk2dBaseSprite> (true);
		Utils.Shuffle(r);

		for(int i = 0; i < r.Length; i++)
		{
			tk2dBaseSprite s = r[i];
			s.transform.localScale = Vector3.zero;
			seq.Insert (delay + 0.97f + timeBetweenEach * i, DOTween.To (() => s.transform.localScale, c => s.transform.localScale = c, Vector3.one, 0.25f).OnStart(() => 
			                                                                                     			      {
					Messenger.Broadcast("SingleCloudStart");
			}).SetEase (Ease.OutElastic));
		}

		// Runs once the whole sequence ends, so after the last cloud has popped in.
		seq.OnComplete (() => 
		                {
			Messenger.Broadcast("SmogRolledIn");
		});

		seq.Play ();
	}

	void ShowCosts()
	{
		LockedGridSpace[] locks = lockedRoot.GetComponentsInChildren<LockedGridSpace> (true);
		foreach(LockedGridSpace l in locks)
		{
			l.ActivateCost(true);
		}
	}
}
