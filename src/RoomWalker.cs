/*
 * Moves a Spine-animated character between a room's waypoint transforms with DOTween, switching
 * between walking and idle animations and updating sorting order as it goes. WalkTo starts a
 * speed-based tween; on completion it walks on at once through WalkToRandom when alwaysMove is
 * set, or else Wander arms moveTimer for a pause of one to seven seconds first. WalkToRandom moves
 * the waypoint index by at most one step at a time, while WalkToDoor walks down the indices until
 * none remain, then waves and sets ReachedDoor. KillTween and Pause act on the shared walkTween.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;

public class RoomWalker : MonoBehaviour {
	public BuildableRoom buildableRoom;
	protected List<Transform> waypoint;

	/// <summary>
	/// WalkToRandom walks to Waypoint[currentWaypoint + 1], while WalkToDoor walks to
	/// Waypoint[currentWaypoint] and then decrements it.
	/// </summary>
	protected int currentWaypoint = 0;

	public int CurrentWaypoint { get { return currentWaypoint; } }

	public string animationPrefix;
	public bool sort = true;
	
	public SkeletonAnimation anim;

	public Tweener walkTween;
	public Tweener emptyTween;

	public bool walking = false;

	protected StringBuilder sb = new StringBuilder();

	public RealTimer moveTimer;

	public bool alwaysMove = false;

	bool paused = false;
	
	bool reachedDoor;
	public bool ReachedDoor { get { return reachedDoor; } set { reachedDoor = value; } }

	public OccupiableRoom hotelRoom { get { return buildableRoom != null ? buildableRoom.GetComponent<OccupiableRoom>() : null; } }

	public virtual void SetAnimation(string animName, bool loop) {
		anim.loop = loop;
		anim.AnimationName = animationPrefix + animName;
	}

	public virtual void AutoSetSortingOrder () {}

	public virtual void SetSortingOrder (int order) {
		foreach (Renderer r in anim.GetComponentsInChildren<Renderer>()) {
			r.sortingOrder = order;
			r.sortingLayerName = "default";
		}
	}

	public void RefreshSortingOrder () {
		if (buildableRoom != null && sort) {
			Vector3 pos = transform.localPosition;
			// Shifts the position to the sprite's lower-left corner before the order is computed.
			pos.y -= anim.GetComponent<Renderer>().bounds.size.y / 2f;
			pos.x -= anim.GetComponent<Renderer>().bounds.size.x / 2f;
			// HIGHER NUMBERS DRAWN LAST/ON TOP
			int order = Mathf.RoundToInt(12 - (pos.y * 20) + pos.x);
			
			if (pos.x <= buildableRoom.innerWallEdge) {
				order += 2 + buildableRoom.BaseSortingOrder;
			} else {
				order += 2 + buildableRoom.InnerSortingOrder;
			}

			SetSortingOrder(order);
		}
	}

	public virtual void WalkTo (Vector3 pos, float speed, RoomWalkerSpace space = RoomWalkerSpace.Local, EventDelegate.Callback cb = null) {
		if (paused) return;
			
		KillTween();

		SetAnimation("walking", true);
		walking = true;

		pos.y += anim.GetComponent<Renderer>().bounds.size.y * 0.4f;
		anim.timeScale = speed;

		if (sort) {
			SetSortingOrder( (int) (transform.position.y * -100) );
		}
		if (space == RoomWalkerSpace.Local) {
			walkTween = DOTween.To(() => transform.localPosition, x => transform.localPosition = x, pos, speed);
		} else {
			walkTween = DOTween.To(() => transform.position, x => transform.position = x, pos, speed);
		}
		if (sort) AutoSetSortingOrder();
		// Speed-based, so speed is units per second rather than a duration; the same value also
		// sets the animation time scale.
		walkTween.SetSpeedBased(true);
		walkTween.SetEase(Ease.Linear);
		walkTween.OnComplete(() => {
			SetAnimation("idle", true);
			walking = false;
			if (alwaysMove) {
				WalkToRandom(moveTimer);
			} else {
				Wander();
			}
			if (cb != null) {
				cb();
			}
		});
		if (paused) walkTween.Pause();
		anim.skeleton.FlipX = pos.x > transform.localPosition.x;
	}

	public void SetWayPoints(List<Transform> points) {
		waypoint = points;
	}

	public void Wander (RealTimer rt=null) {
		BuildableRoom closestRoom = null;

		int timer = UnityEngine.Random.Range(1, 8);
		moveTimer.Initialize(System.TimeSpan.FromSeconds(timer), WalkToRandom);
	}
	
	public void WalkToRandom (RealTimer rt=null) {
		if (!paused && buildableRoom != null) {
			// Index 0 always steps to 1 and the second-to-last index steps back, so a walker turns
			// at both ends; otherwise it takes a random step, moved forward when alwaysMove is set
			// and the step left it in place.
			if (currentWaypoint == 0) {
				currentWaypoint = 1;
			} else if (currentWaypoint + 2 == Waypoint.Count) {
				currentWaypoint--;
			} else {
				int prev = currentWaypoint;
				currentWaypoint += NGUITools.RandomRange(-1, 1);

				if (alwaysMove && prev == currentWaypoint) currentWaypoint++;
			}
			
			if (Waypoint == null && buildableRoom) {
				Waypoint = buildableRoom.waypoints; 
			}
			// Clamps the target to the list: with 5 waypoints, index 4 steps back to 3 so it
			// targets waypoint 4, and anything below -1 becomes -1 so it targets waypoint 0.
			if (currentWaypoint + 1 >= Waypoint.Count) {
				currentWaypoint--;
			} else if (currentWaypoint < -1) {
				currentWaypoint = -1;
			}
			
			WalkTo(Waypoint[currentWaypoint + 1].localPosition, 0.5f);
		}
	}

	/// <summary>
	/// Each completed leg calls WalkToDoor again, walking down the indices with a fixed half-second
	/// tween until the index leaves the list; then the walker waves and reachedDoor becomes true.
	/// </summary>
	public void WalkToDoor(RealTimer rt = null) {
		if (buildableRoom != null) {
			KillTween();
			reachedDoor = false;
			if (Waypoint != null && currentWaypoint >= 0 && currentWaypoint < Waypoint.Count) {
				SetAnimation("walking", true);
				walking = true;
				Vector3 pos = Waypoint[currentWaypoint].localPosition;
				pos.y += anim.GetComponent<Renderer>().bounds.size.y * 0.4f;
				walkTween = DOTween.To(() => transform.localPosition, x => transform.localPosition = x, pos, 0.5f);
				walkTween.SetEase(Ease.Linear);
				walkTween.OnComplete(() => {
					SetAnimation("idle", true);
					walking = false;
					WalkToDoor ();
					// WALKED INTO DOOR
				});
				anim.skeleton.FlipX = pos.x > transform.localPosition.x;
				currentWaypoint--;
				reachedDoor = false;
			} else {
				SetAnimation("wave", true);
				anim.timeScale = 1f;

				reachedDoor = true;
				// FULL TIME STANDING IN DOOR
			}
		}
	}
	
	/// <summary>
	/// Pauses or resumes the current tween; while paused, WalkTo and WalkToRandom start no new
	/// walks.
	/// </summary>
	public void Pause (bool pause) {
		if (pause) {
			walkTween.Pause();
			paused = true;
		} else {
			paused = false;
			walkTween.Play();
		}
	}
	
	void OnDestroy () {
		KillTween();
	}

	public void KillTween () {
		// The callback is cleared before Kill so a killed walk does not chain the next move.
		if (walkTween != null) {
			walkTween.OnComplete(null);
			walkTween.Kill(false);
		}
	}
	public void ResetReachedDoor () {
		reachedDoor = false;
	}

	public List<Transform> Waypoint { get { return waypoint; } set { waypoint = value; } }
}
