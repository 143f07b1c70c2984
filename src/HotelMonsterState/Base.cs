/*
 * Supplies the defaults for every guest-monster state: most events and queries do nothing or
 * return false, zero or None until a concrete state overrides them, while the callout bubble and
 * walking are implemented here. One showingCallout flag tracks the callout, the show and hide
 * methods toggle it, and CalloutCheck picks between them from the hotel state and UI layer.
 * Walking is two chained axis-aligned DOTween legs, and the vertical leg keeps depth and sorting
 * order in step with height.
 */
using UnityEngine;
using DG.Tweening;

namespace HotelMonsterState
{
	public abstract class Base
	{
		/// <summary>
		/// True from a ShowCallout that bloops the bubble in until the next HideCallout, so
		/// repeated show or hide calls don't replay the bloop.
		/// </summary>
		private bool showingCallout = false;

		// MONSTER EVENTS
		public virtual void Enter(HotelMonster monster) {}
		public virtual void Update(HotelMonster monster) {}
		public virtual void Exit(HotelMonster monster) {}
		public virtual void Lure(HotelMonster monster) {}
		public virtual void SpeechClose(HotelMonster monster) {}

		// MAKE ME HAPPY
		public virtual void Feed(HotelMonster monster, MealData meal) {}
		public virtual void Clean(OccupiableRoom room) {}
		public virtual void AcceptMission(HotelMonster monster) {}
		public virtual void DeclineMission(HotelMonster monster) {}

		// CHECK OUT PROCESS
		public virtual void SelectRoom(HotelMonster monster) {}
		public virtual bool IsHungry { get { return false; } }
		public virtual bool IsCheckingOut { get { return false; } }
		public virtual int RemainingMinutesAfterService { get { return 0; } }
		public virtual bool ForceRequest (HotelMonster monster, CheckedIn.Request request, string icon = "")  { return false; }
		public virtual CheckedIn.Request CurrentRequest { get { return CheckedIn.Request.None; } }

		// MOVEMENT
		public virtual void GoToAmenity(HotelMonster monster, AmenityRoom room) {}
		public virtual void MoveUp(HotelMonster monster) {}
		public virtual bool InAmenity {get{ return false; }}

		public virtual void ShowArrow(HotelMonster monster) {}
		public virtual void PlayEmotion(HotelMonster monster, string anim) {}
		public virtual void SetSortingOrderBasedOnState() { }

		public virtual void RoomPainted(string colour) { }
		public virtual void RequestPaint(HotelMonster monster, string colour) {}

		/////////////////////////////
		/// CALLOUT
		/////////////////////////////
		protected bool ShowingCallout { get { return showingCallout; } }

		/// <summary>
		/// Checks run in priority order: a cinematic camera or room fusing hides the bubble,
		/// otherwise the base UI layer shows it, otherwise it hides unless a room is selected,
		/// which leaves it as it is.
		/// </summary>
		public virtual void CalloutCheck(HotelMonster monster)
		{
			HotelState state = Messenger.Request<HotelState>("GetCurrentState");

			if (CinematicCamera.IsCinematic || state == HotelState.FusingRooms)
				HideCallout(monster);
			else if (UIElement.OnBaseUILayer)
				ShowCallout(monster);
			else if (state != HotelState.RoomSelected)
				HideCallout(monster);
		}

		/// <summary>
		/// Bloops in only on a hidden-to-shown change, so repeated calls from CalloutCheck replay
		/// nothing.
		/// </summary>
		public virtual void ShowCallout(HotelMonster monster)
		{
			if (!showingCallout)
			{
				// calloutText is null-checked here and in the icon overload, since a guest may
				// have none.
				if (monster.calloutText != null) monster.calloutText.gameObject.SetActive(false);
				monster.calloutIcon.gameObject.SetActive(true);
				monster.BloopCallout(true);

				showingCallout = true;
			}
		}

		public enum IconType
		{
			Regular,
			Bubble,
			Red,
		}

		/// <summary>
		/// Refreshes the bubble's contents even when it is already up, then delegates to the
		/// one-argument overload, so the bloop plays only if it was hidden.
		/// </summary>
		public virtual void ShowCallout(HotelMonster monster, string icon, IconType type = IconType.Regular, string paintColour = "")
		{
			// always display bubbles with white colour
			monster.calloutBackground.color = Color.white;

			// Regular leaves the background to ShowCheckinRequest, Red uses the red bubble, and
			// Bubble uses the plain bubble for custom guests and the gold one otherwise.
			if (type == IconType.Regular)
				monster.ShowCheckinRequest();
			else if (type == IconType.Red)
				monster.calloutBackground.SetSprite("Thought_bubble_small_red");
			else
				monster.calloutBackground.SetSprite(monster.data.custom ? "Thought_bubble_small" : "Thought_bubble_small_gold");

			// An empty paintColour gives white and hides the swatch; a non-empty key is looked up
			// in the paint colour database and shown.
			monster.paintCalllout.color = (!string.IsNullOrEmpty(paintColour)) ? (DatabaseAsset<PaintColourData>.Get(paintColour).colour) : (Color.white);
			monster.paintCalllout.gameObject.SetActive(!string.IsNullOrEmpty(paintColour));

			monster.calloutIcon.SetSprite(icon);
			if (monster.calloutText != null) monster.calloutText.gameObject.SetActive(false);
			monster.calloutIcon.gameObject.SetActive(true);

			ShowCallout(monster);
		}

		public virtual void HideCallout(HotelMonster monster)
		{
			if (showingCallout)
			{
				monster.BloopCallout(false);
				showingCallout = false;
			}
		}

		/////////////////////////////
		/// END CALLOUT
		/////////////////////////////

		public virtual void Click(HotelMonster monster) {}
		public virtual bool RoomSelect(HotelMonster monster) { return false; }

		public virtual void HideArrow(HotelMonster monster)
		{
			var arrow = monster.transform.FindChild("Arrow");
			if (arrow)
				Object.Destroy(arrow.gameObject);
		}

		/// <summary>
		/// Stops any running tween, then walks two straight legs, horizontal first or vertical
		/// first; idle and the optional callback run only when the second leg completes.
		/// </summary>
		public virtual void StartWalk(HotelMonster monster, Vector3 target, EventDelegate.Callback callback, bool horizontalFirst)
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
					});
				});
			}
		}

		protected Tweener WalkHorizontal(HotelMonster monster, Vector3 target)
		{
			// Copies local y into local z so depth follows height; this leg leaves y unchanged, so
			// setting it once beforehand is enough.
			monster.transform.localPosition = new Vector3(monster.transform.localPosition.x, monster.transform.localPosition.y, monster.transform.localPosition.y);
			Vector3 pos = new Vector3(target.x, monster.transform.position.y, monster.transform.position.z);

			// Faces left (FlipX false) when the target is to the left, right otherwise.
			monster.anim.skeleton.FlipX = target.x < monster.transform.position.x ? false : true;

			// Speed-based, so WalkSpeed is units per second; each leg overwrites
			// monster.walkTween, which then refers to the leg in progress.
			monster.walkTween = DOTween.To(() => monster.transform.position, x => monster.transform.position = x, pos, monster.WalkSpeed)
				.SetEase(Ease.Linear)
					.SetSpeedBased();

			return monster.walkTween;
		}

		protected Tweener WalkVertical(HotelMonster monster, Vector3 target)
		{
			Vector3 pos = new Vector3(monster.transform.position.x, target.y, monster.transform.position.z);

			monster.walkTween = DOTween.To(() => monster.transform.position, x => monster.transform.position = x, pos, monster.WalkSpeed)
				.SetEase(Ease.Linear)
					.SetSpeedBased()
						.OnUpdate(() =>
						{
							// Y changes every frame on this leg, so depth and sorting order are
							// refreshed on each update.
							if (monster != null)
							{
								monster.transform.localPosition = new Vector3(monster.transform.localPosition.x, monster.transform.localPosition.y, monster.transform.localPosition.y);
								SetSortingOrderBasedOnState();
							}
						});

			return monster.walkTween;
		}
	}
}
