/*
 * Locked grid spaces fill hotel grid cells until cleared, and their cleared state is saved as one
 * bit per index in a shared BitmaskString stored under "GridSpaces". A space can only be opened
 * once no other locked space sits in the row below it, and on row 12 once none sits beside it on
 * the side facing the middle. Start snaps the space to the grid and builds its clouds. After a
 * frame, Start opens spaces already marked cleared or shows their cost, while locked ones wait for
 * "OpenLockedGridSpace", which OpenRoom broadcasts after setting a new bit. Static state tracks
 * the live spaces and their lowest gridY, which moves the top camera bound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine;
using TMPro;

public class LockedGridSpace : ServiceRoom
{
	private const string maskKey = "GridSpaces";
	private static Camera mainCam;
	public static BitmaskString maskString;
	/// <summary>
	/// Spaces join this list in Start and leave it in OpenRoom, and FindLowestY scans it.
	/// </summary>
	private static List<LockedGridSpace> allSpaces;
	private static int lowestY;
	private static DropTable dropTable;
	private static Transform topCameraBound;

	/// <summary>
	/// Checks the row directly below across the full width, so any LockedGridSpace there locks this
	/// one. On row 12 it also checks one side. With a grid width of 40 the middle is 20: a space at
	/// gridX 25 has left 24 ≥ 20, so its left column is checked, and a space at gridX 10 with width
	/// 6 has right 16 &lt; 20, so its right column is checked.
	/// </summary>
	public override bool Locked
	{
		get 
		{
			int y = gridY - 1;
			for(int x = gridX; x < gridX + width; ++x)
			{
				if(hotelGrid.IsNodeOccupied(x,y))
				{
					LockedGridSpace locked = hotelGrid.GetGridOccupant(x,y).GetComponent<LockedGridSpace>();
					if(locked != null)
					{
						return true;
					}
				}
			}

			// check if anything covering left or right
			if(gridY == 12)
			{
				int left = gridX - 1;
				int right = gridX + width;

				if(left >= (hotelGrid.width / 2) && LeftLocked()) return true;
				else if(right < (hotelGrid.width / 2) && RightLocked()) return true;

				else return false;
			}
			else return false;
		}
	}

	/// <summary>
	/// This getter has side effects: it loads the mask on first use, and when index exceeds
	/// MaxLength it grows the mask and saves it.
	/// </summary>
	public override bool Opened
	{
		get
		{
			if(maskString == null)
			{
				maskString = new BitmaskString(Messenger.Request<string, string>("GetString", maskKey));
			}

			if(index > maskString.MaxLength)
			{
				maskString.ChangeLength(index);
                Messenger.Broadcast<string, string>("SetString", maskKey, maskString.Text);
				Messenger.Broadcast("SaveData");
			}
			return maskString.IsSet(index);
		}
	}

	[Header("Unlocked")]
	public tk2dSprite softIcon;
	public tk2dSprite thirdIcon;

	public int levelUnlocked;

	public int softCost;
	public int thirdCost;
	public int index;
	public TextMeshPro softLabel;
	public TextMeshPro thirdLabel;
	public UIGrid currencyGrid;
	public UIGrid clouds;

	public tk2dSlicedSprite filler;

	[Header("Balloons")]
	public SkeletonAnimation balloon;
	public bool hasBalloon;
	public GameObject balloonParticle;

	public bool isDark;

	/// <summary>
	/// Scans the column just left of the space over its whole height; at the grid's left edge it
	/// returns false.
	/// </summary>
	bool LeftLocked()
	{
		int x = gridX - 1;
		LockedGridSpace locked = null;
		if(x >= 0)
		{
			for(int y = gridY; y < gridY + height; ++y)
			{
				if(hotelGrid.IsNodeOccupied(x,y))
				{
					locked = hotelGrid.GetGridOccupant(x,y).GetComponent<LockedGridSpace>();
					if(locked != null)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Mirrors LeftLocked on the column just past the right edge.
	/// </summary>
	bool RightLocked()
	{
		int x = gridX + width;
		LockedGridSpace locked = null;
		if(x < hotelGrid.width)
		{
			for(int y = gridY; y < gridY + height; ++y)
			{
				if(hotelGrid.IsNodeOccupied(x,y))
				{
					locked = hotelGrid.GetGridOccupant(x,y).GetComponent<LockedGridSpace>();
					if(locked != null)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns true when any cell in the row directly above is occupied; the top row returns false.
	/// </summary>
	bool TopCovered()
	{
		int y = gridY + height;
		if((gridY + height) >= hotelGrid.height) return false;
		return hotelGrid.IsRangeOccupied(gridX, y, width, 1);
	}

    protected override void Awake()
    {
		base.Awake();
		if (allSpaces == null) allSpaces = new List<LockedGridSpace>();

		if (dropTable == null)
		{
			dropTable = Resources.Load<DropTable>("DropTables/SmogBalloons");
		}

		filler.color = ColourPalette.cloudFillDefault;
	}

	IEnumerator Start()
	{ 
		if (mainCam == null)
		{
			// These shared statics are filled only by the first Start, which finds mainCam null.
			mainCam = UICamera.FindCameraForLayer(LayerMask.NameToLayer("Default")).cachedCamera;
			lowestY = hotelGrid.buildLimitMaxY;
			topCameraBound = GameObject.Find("CameraBounds/TopBound").transform;
		}

		allSpaces.Add(this);

		softLabel.gameObject.SetActive(false);
		thirdLabel.gameObject.SetActive(false);

		softLabel.text = softCost.ToString("n0");
		thirdLabel.text = thirdCost.ToString("n0");

		// A space that cannot snap because its cells are taken is logged and opened, which saves
		// its bit and destroys it.
		if (!SnapToGrid(gridX, gridY))
		{
			DisableLogging.Logger.LogError(string.Format("Smog spawning in an occupied space, saving as being cleared: {0} - ({1},{2})\nOccupied by {3}", name, gridX, gridY, hotelGrid.GetGridOccupant(gridX, gridY).name));
			OpenRoom();
			yield break;
		}

		clouds.maxPerLine = width / 6;

		// One cloud per 6 cells of width on each line; for example, width 12 and height 8 give 2 ×
		// ceil(8/6) = 4 clouds.
		int count = (width / 6) * Mathf.CeilToInt(height/6f);
		clouds.PopulateGrid(count, delegate(int i, Transform t)
		{

		}, null);
		// Each cell is 0.44 world units.
		GetComponent<BoxCollider2D>().size = new Vector2(width*.44f, height*.44f);

		clouds.transform.SetWorldZ(gridY / 6);

        // Starts that run this frame finish before end of frame, so other spaces have snapped
        // before Locked inspects their cells.
        yield return new WaitForEndOfFrame();
        // Read only for the getter's side effect of growing and saving the mask.
        _ = Opened;
		// if no locks just unlock it
		if (!Locked)
		{
			if (Opened)
			{
				OpenRoom();
			}
			else
			{
				Unlock();
				if (gridY < lowestY)
				{
					lowestY = gridY;
				}
			}
		}
		else
		{
			// Spaces that are still locked re-check each time another space opens.
			Messenger.AddListener("OpenLockedGridSpace", OnOpenedOther);
		}

		if(TopCovered())
		{
			SizeFill();
		}
		else
		{
			filler.gameObject.SetActive(false);
		}

		balloon.gameObject.SetActive(hasBalloon);
		if(hasBalloon)
		{
			// The balloon sits 1.34 units up per started 6-cell block, and its idle start is
			// staggered by 0 to 0.5 s in 0.1 s steps.
			balloon.transform.localPosition = new Vector3(0f, Mathf.CeilToInt(height/6f) * 1.34f, -0.2f);
			yield return new WaitForSeconds(Random.Range(0, 6) * 0.1f);
			balloon.state.SetAnimation(0, "idle", true);
		}

	}

	/// <summary>
	/// Sizes the filler at 44 units per cell, reaching one extra cell toward each locked neighbour
	/// and shifting 0.44 toward a single one; with no locked neighbour it is one cell narrower. For
	/// width 12 with both neighbours locked, the filler is 14 × 44 = 616 wide, and its height is
	/// ceil(height/6) × 300.
	/// </summary>
	void SizeFill()
	{
		bool right = RightLocked();
		bool left = LeftLocked();
		float width = 0f;
		float xVal = 0f;
		
		if(right && left)
		{
			width = (this.width + 2) * 44;
		}
		else if(right)
		{
			width = (this.width + 1) * 44;
			xVal = 0.44f;
		}
		else if(left)
		{
			width = (this.width + 1) * 44;
			xVal = -0.44f;
		}
		else
		{
			width = (this.width - 1) * 44;
		}
		
		filler.dimensions = new Vector2(width, Mathf.CeilToInt(height/6f) * 300);
		filler.transform.localPosition = new Vector3(xVal, (Mathf.CeilToInt(height/6f)-1) * -1.32f, 0f);
	}


	protected override void OpenRoom()
	{
		UnoccupyNodes();
		// Destroy takes effect at end of frame, so the rest of this method still runs.
		Destroy(gameObject);
		allSpaces.Remove(this);

		FindLowestY();

		if(maskString == null)
		{
			maskString = new BitmaskString(Messenger.Request<string, string>("GetString", maskKey));
		}
		if(index > maskString.MaxLength)
		{
			maskString.ChangeLength(index);
		}
	

		// Saving and broadcasting happen only the first time a bit is set.
		if(!maskString.IsSet(index))
		{
			lowestY = hotelGrid.buildLimitMaxY;
			maskString.Set(index, true);
            Messenger.Broadcast<string, string>("SetString", maskKey, maskString.Text);
			Messenger.Broadcast("SaveData");
			Messenger.Broadcast("OpenLockedGridSpace");
		}
	}

	public void AwardXP()
	{
		// Base XP is 25 × gridY / 100, rounded, so gridY 40 gives 10 before CalculateReward is
		// applied.
		int xp = Mathf.RoundToInt(25f * ((float)gridY/100f));
		int rewardXp = GeneralUtils.CalculateReward("SmogXP", xp);
		Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.XP, rewardXp, "level_star", gameObject);
	}

	/// <summary>
	/// Recomputes the minimum gridY over live spaces, falling back to buildLimitMaxY when the list
	/// is empty or null. The camera bound is moved and listeners are told only when the value
	/// changed.
	/// </summary>
	public static int FindLowestY()
	{
		int oldLow = lowestY;
		lowestY = hotelGrid.buildLimitMaxY;

		if(allSpaces != null)
		{
			foreach(LockedGridSpace space in allSpaces)
			{
				if(space.gridY < lowestY)
				{
					lowestY = space.gridY;
				}
			}
		}

		if(oldLow != lowestY)
		{
			RaiseCameraBounds();
			Messenger.Broadcast("NewLowestCloudY");
		}

		return lowestY;
	}

	/// <summary>
	/// Moves the top bound to 8 units above the lowest row, keeping its x and z, and only when that
	/// raises it.
	/// </summary>
	public static void RaiseCameraBounds()
	{
		Vector3 a = hotelGrid.GetNodePosition(0, lowestY);
		if (topCameraBound != null)
		{
			if (a.y > topCameraBound.position.y - 8)
			{
				a.x = topCameraBound.position.x;
				a.z = topCameraBound.position.z;
				a.y += 8;
				topCameraBound.position = a;
			}
		}

		Messenger.Broadcast("ResetCameraBounds");
	}

	/// <summary>
	/// Confirming the popup calls PlayRemoveAnimation, which hands this space to the "ClearSmog"
	/// listener.
	/// </summary>
	protected override void StartOpen()
	{
		Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", new ConfirmInfo(){
				soft = softCost,
				third = thirdCost,
				icon = "Icon_lock",
				title = Utils.Localize("ConfirmUnlockGridSpace"),
				desc = Utils.Localize("ConfirmUnlockGridSpaceDesc"),
				callback = PlayRemoveAnimation});
	}

	void PlayRemoveAnimation()
	{
		Messenger.Broadcast<LockedGridSpace>("ClearSmog", this);
		
	}

	/// <summary>
	/// Left empty, so level-ups do not affect these spaces.
	/// </summary>
	protected override void OnLevelledUp(int value)
	{

	}

	/// <summary>
	/// Unlocks and unsubscribes once no neighbour locks it; SizeFill reruns every time because
	/// neighbours may have changed.
	/// </summary>
	void OnOpenedOther()
	{
		if(!Locked)
		{
			Unlock();

			Messenger.RemoveListener("OpenLockedGridSpace", OnOpenedOther);
		}
		SizeFill();
	}

	/// <summary>
	/// Shows only labels with a non-zero cost and forces a mesh update so label bounds are current.
	/// Each icon is then placed left of its label with a 0.1 gap. Destroying lockedRoot removes the
	/// locked visuals.
	/// </summary>
	void Unlock()
	{
		softLabel.gameObject.SetActive(softCost > 0);
		thirdLabel.gameObject.SetActive(thirdCost > 0);
		currencyGrid.Reposition();
		softLabel.ForceMeshUpdate();
		thirdLabel.ForceMeshUpdate();

		Vector3 p = softLabel.bounds.center;
		p.x -= softLabel.bounds.extents.x;
		p.x -= softIcon.GetBounds().extents.x;
		p.x -= 0.1f;
		softIcon.transform.localPosition = p;
		softLabel.transform.localPosition = new Vector3(softIcon.GetBounds().extents.x, softLabel.transform.localPosition.y, 0f);

		p = thirdLabel.bounds.center;
		p.x -= thirdLabel.bounds.extents.x;
		p.x -= thirdIcon.GetBounds().extents.x;
		p.x -= 0.1f;
		thirdIcon.transform.localPosition = p;
		thirdLabel.transform.localPosition = new Vector3(thirdIcon.GetBounds().extents.x, thirdLabel.transform.localPosition.y, 0f);

		Destroy(lockedRoot);
	}

	/// <summary>
	/// Locked spaces ignore presses. Pressing hides the filler and brings the clouds and balloon
	/// forward, and releasing restores their depth and colours.
	/// </summary>
	protected override void OnPress(bool isDown)
    {
		if(!Locked)
		{
			base.OnPress(isDown);

			if(isDown)
			{
				filler.gameObject.SetActive(false);
				clouds.transform.SetLocalZ(-100);
				SetCloudColour(isDark ? ColourPalette.cloudFillDefault : ColourPalette.cloudSelect);

				if(hasBalloon)
				{
					balloon.GetComponentInChildren<tk2dBaseSprite>().color = ColourPalette.cloudFillSelect;
					balloon.transform.SetLocalZ(-101f);
				}
			}
			else
			{
				filler.gameObject.SetActive(!isDark);
				clouds.transform.SetWorldZ(gridY/6);
				SetCloudColour(isDark ? ColourPalette.cloudSelect : Color.white);

				if(hasBalloon)
				{
					balloon.GetComponentInChildren<tk2dBaseSprite>().color = ColourPalette.cloudFillDefault;
					balloon.transform.SetLocalZ(-0.2f);
				}
			}
		}

    }

	public void SetCloudColour(Color c)
	{
		foreach(tk2dSprite sprite in clouds.GetComponentsInChildren<tk2dSprite>())
		{
			sprite.color = c;
		}
	}

	protected override void Clicked()
    {
		if(!Locked)
		{
        	base.Clicked();
		}
    }

	protected override void Popup()
	{
		// Don't do anything here!
	}

	protected override void SetSortableRenderers()
	{
		// Don't do anything here!
	}

	public override void RefreshSortingOrder(int x, int y)
	{
		// Don't do anything here!
	}

	[ContextMenu("Clear All Smog")]
	public void ClearAllSmog()
	{
		foreach(LockedGridSpace smog in allSpaces)
		{
			smog.UnoccupyNodes();
			Destroy(smog.gameObject);

			maskString.Set(smog.index, true);
		}

		FindLowestY();

		maskString.Set(index, true);
		Messenger.Broadcast<string, string>("SetString", maskKey, maskString.Text);
		Messenger.Broadcast("SaveData");
		Messenger.Broadcast("OpenLockedGridSpace");
	}

	/// <summary>
	/// A space without a balloon opens at once. With a balloon, the "tap" animation's "particle"
	/// event drops a prize, and completion opens the room.
	/// </summary>
	public void PopBalloon()
	{
		if(hasBalloon)
		{
			balloon.state.SetAnimation(0, "tap", false);

			Spine.AnimationState.CompleteDelegate openRoom = delegate(Spine.AnimationState state, int trackIndex, int loopCount) 
			{
				OpenRoom();
			};

			Spine.AnimationState.EventDelegate callback = delegate(Spine.AnimationState state, int trackIndex, Spine.Event e) 
			{
				if(e.Data.Name == "particle")
				{
					balloonParticle.gameObject.SetActive(true);
					DropPrize();
				}
			};

			balloon.state.Complete += openRoom;
			balloon.state.Event += callback;
		}
		else
		{
			OpenRoom();
		}
	}

	/// <summary>
	/// Premium items carry a count in parameters[0], and resource items carry a key and a count.
	/// Every drop awards XP. The particle is detached so it stays after the space is destroyed.
	/// </summary>
	void DropPrize()
	{
		Drop.Item item = dropTable.Drop();

		balloonParticle.transform.parent = null;

		if(item.type == RewardType.Premium)
		{
			int count = int.Parse(item.parameters[0]);
			int reward = GeneralUtils.CalculateReward("SmogHard", count);
			Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatToUI", FloatToUI.Type.HardCurrency, reward, "Icon_hard_currency", balloonParticle.gameObject);
		}
		else if(item.type == RewardType.Resource)
		{
			AmenityResourceData data = DatabaseAsset<AmenityResourceData>.Get(item.parameters[0]);
			int count = int.Parse(item.parameters[1]);
			data.ModifyQuantity(count);
			
			Messenger.Broadcast<FloatToUI.Type, int, string, GameObject>("SpawnFloatFadeAway", FloatToUI.Type.Other, count, data.icon, balloonParticle.gameObject);
		}

		AwardXP();

		Messenger.Broadcast("SaveData");
	}

	public void ActivateCost(bool active)
	{
		currencyGrid.gameObject.SetActive(active);
	}
}
