/*
 * Handles the decoration tiles on grid rows 12 and above, which can be bought, dragged, snapped,
 * selected and removed, with UI and state changes sent as Messenger broadcasts. Placing or
 * removing a facade calls CheckSides, which records same-data neighbours in adjacentSides and
 * queues each one in a static list. Each queued neighbour runs CheckSides in turn, so a whole
 * connected group gets queued. ProcessRefreshQueue then calls RefreshSprite on the queue with the
 * static refreshing flag raised. The flag blocks new queueing and random texture picks until the
 * list is cleared.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

/** 
 * A Facade is the outside decoration of the hotel that appears on the top line of the build grid. Players can
 * Buy and add new facades to customize their hotel's appearance.
 */
public class Facade : GridObject
{
	/// <summary>
	/// One bit per neighbour direction, OR-ed into adjacentSides; None means no matching neighbour.
	/// </summary>
	[System.Flags]
	public enum Sides
	{
		None		= 0,
		Top			= 1 << 0,
		Right		= 1 << 1,
		Bottom		= 1 << 2,
		Left		= 1 << 3,
		TopLeft		= 1 << 4,
		TopRight	= 1 << 5,
		BottomLeft	= 1 << 6,
		BottomRight	= 1 << 7
	};

	protected Sides adjacentSides = Sides.None;
	public tk2dSprite sprite;
	public List<string> textures;
	protected FacadeData data;
	protected FacadeManager facadeManager;
	public bool isNew = false;
	public int spriteNum = 0;
	/// <summary>
	/// Static queue shared by all facades; QueueFacadeRefresh's Contains check keeps each facade in
	/// it at most once.
	/// </summary>
	private static List<Facade> refreshingFacades;
	/// <summary>
	/// Static; true only while ProcessRefreshQueue runs, so CheckSides calls made during
	/// RefreshSprite do not change the list mid-foreach.
	/// </summary>
	private static bool refreshing = false;

	public int SpriteNum
	{
		get
		{
			return spriteNum;
		}
	}

	public FacadeData Data
	{
		get
		{
			return data;
		}
	}

	public Sides AdjacentSides
	{
		get
		{
			return adjacentSides;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		sortableRenderers.Add(sprite.GetComponent<Renderer>());
		sortableRenderers.Add(border.GetComponent<Renderer>());

		facadeManager = MonoSingleton<FacadeManager>.Instance;
		gridObjects = new List<GridObject>();
	}

	protected override void Start()
	{
		base.Start();

		if (refreshingFacades == null) {
			refreshingFacades = new List<Facade>();
		}

		refreshing = false;
	}

	public virtual void Set(FacadeData d)
	{
		data = d;
		name = data.key;

		textures = data.textures;

		// A zero offset leaves both positions as they are; otherwise the border moves by the
		// opposite amount to the sprite.
		if (data.offset != Vector2.zero) {
			sprite.transform.localPosition = data.offset;
			border.transform.localPosition = -data.offset;
		}
	}

	public override void RefreshSortingOrder(int x, int y)
	{
		base.RefreshSortingOrder(x, y);
		border.GetComponent<Renderer>().sortingOrder = baseSortingOrder + 1;
	}

	public virtual void RefreshSprite()
	{
		// During a queued group refresh the texture is kept, so a new random pick happens only
		// outside ProcessRefreshQueue. The int Random.Range excludes its upper bound, giving 0 to
		// Count-1.
		if (!refreshing) {
			spriteNum = Random.Range(0, textures.Count);

			sprite.SetSprite(textures[spriteNum]);
		}
    }

	public void SetSprite(int n)
	{
		spriteNum = n;

		sprite.SetSprite(textures[n]);
	}

	protected override void RemoveFromGrid()
	{
		// A negative gridX marks a facade that is not on the grid, so there is nothing to update.
		// Sides are checked before the base removal so the probes still start from this facade's
		// position.
		if (gridX > -1) {
			Messenger.Broadcast("RemoveFacade", this);

			CheckSides();

			ProcessRefreshQueue();
		}

		base.RemoveFromGrid();

		Messenger.Broadcast("SetCurrentState", HotelState.BuildingFacades);
	}

	public override bool SnapToGrid(int x, int y)
    {
		// Only can snap to valid facade nodes (top row)
		if (y < 12) {
			return false;
		}

		bool v = base.SnapToGrid(x, y);

		CheckSides();

		ProcessRefreshQueue();

		// isNew is cleared first, so FacadeBought is sent once per bought facade.
		if (isNew) {
			isNew = false;
			Messenger.Broadcast("FacadeBought", data.key);
		}

        return v;
    }

	protected override void OnPress(bool isDown)
	{
		base.OnPress(isDown);
	}

	protected override void Clicked()
	{
		HotelState currentState = Messenger.Request<HotelState>("GetCurrentState");
		
		if (currentState == HotelState.BuildingFacades || currentState == HotelState.RoomSelected || currentState == HotelState.Idle) {
			Select();
		}
	}

	protected override void Pressed(GridObject currentRoom, HotelState currentState)
	{
		// Outside facade building, a press behaves as for any grid object. Inside it, pressing the
		// current facade while it is placed lifts it off the grid and starts a drag.
		if (currentState != HotelState.BuildingFacades) {
			base.Pressed(currentRoom, currentState);
		}
		else if (Messenger.Request<Facade>("GetCurrentFacade") == this && gridX >= 0) {
			Messenger.Broadcast("RemoveFacade", this);

			RemoveFromGrid();
			StartDrag();

			Messenger.Broadcast("HideFacadeHandles");
		}

		// Turns the renderer back on in case the MoveTimer handler hid it.
		if (onGrid) {
			GetComponent<Renderer>().enabled = true;
		}
	}

	protected override void Released(GridObject currentRoom, HotelState currentState)
	{
        // Negative gridX means the facade is not placed yet. It is put at the last valid snap node
        // or rejected.
        if (gridX < 0)
        {
			Messenger.Broadcast("ShowFacadeButtonsOffset", transform, new Vector3(0.2f, 0));

            StopDrag();

			Messenger.Broadcast("Set", this as GridObject);
			Messenger.Broadcast("SetCurrentFacade", this);

            if (canSnap)
            {
                PositionOnGrid(snapX, snapY);
            }
            else
            {
				// Rejection returns early, skipping the placement message and the camera move.
				Messenger.Broadcast("DenyFacades");
                return;
			}

			Messenger.Broadcast("NewFacadePlaced");

			Messenger.Broadcast("SetCameraZoom", 0.4f, 0.15f);
			Messenger.Broadcast("SetCameraTarget", this.gameObject, Vector3.zero, 0.15f, false);
		}
        else
        {
			// The position is recorded before base.Released so a move can be told from a drop in
			// place. NewFacadePlaced is sent only on a change, and SaveFacades on every valid
			// drop.
			int xBefore = gridX;
			int yBefore = gridY;

            base.Released(currentRoom, currentState);

            if (currentRoom == this as GridObject)
            {
                Select();
            }

			Messenger.Broadcast("AddFacade", this);
			
			if (!canSnap) {
				Messenger.Broadcast("HideFacadeHandles");
				Messenger.Broadcast("DenyRoomSnap");

				HideBorder();
			}
			else {
				if (xBefore != gridX || yBefore != gridY) {
					Messenger.Broadcast("NewFacadePlaced");
				}

				Messenger.Broadcast("SaveFacades");
			}
		}
	}

	protected void Select()
	{
		// Only can select if we're not constructing a different facade
		if (ConstructingFacade()) {
		 	return;
		}

		Facade currentFacade = Messenger.Request<Facade>("GetCurrentFacade");
		
		// Selection is blocked while the current facade is still off the grid; a null or destroyed
		// current facade does not block it.
		if (currentFacade && currentFacade.gridX < 0) {
			return;
		}

		Messenger.Broadcast("DeselectCurrentRoom");
		Messenger.Broadcast("SetCurrentRoom", this as GridObject);
        
		Messenger.Broadcast("SetCurrentFacade", this);
		Messenger.Broadcast("ShowFacadeHandles", this);
		Messenger.Broadcast("HideFacadeButtons");

		Messenger.Broadcast("SetCurrentState", HotelState.BuildingFacades);

		if (currentFacade != this) {
			Messenger.Broadcast("OpenFacade");
		}
	}

	protected void DeselectRoom()
	{
		if (Messenger.Request<int>("GetFacadeGhostCount") == 0) {
			HideBorder();

			Messenger.Broadcast("HideFacadeHandles");

			// An unplaced facade slides off screen and is destroyed; a placed one stays, and the
			// hotel returns to Idle.
			if (gridX < 0) {
				SlideOut();
				Messenger.Broadcast("OpenBuild");
			}
			else {
				UIElement.PopToBase();
				
				Messenger.Broadcast("SetCurrentRoom", null as GridObject);
				Messenger.Broadcast("SetCurrentState", HotelState.Idle);
			}
		}
	}

	public void Remove()
	{
		Messenger.Broadcast("RemoveFacade", this);
		// Neighbours are refreshed before the nodes are released and the object is destroyed.
		RefreshAdjacent();

		UnoccupyNodes();

		Destroy(gameObject);
	}

	protected void CheckSides()
	{
		adjacentSides = Sides.None;

		// Top
		Facade f = facadeManager.GetFacade(gridX, gridY + 2);

		// Only facades whose data compares equal with == count. For a facade at (4,12), the probes
		// are Top (4,14), Right (6,12), Bottom (4,11) and Left (3,12). The corners are at x 3 or 6
		// and y 11 or 14.
		if (f != null && f.data == data) {
			adjacentSides |= Sides.Top;
			QueueFacadeRefresh(f);
		}

		// Right
		f = facadeManager.GetFacade(gridX + 2, gridY);

		if (f != null && f.data == data) {
			adjacentSides |= Sides.Right;
			QueueFacadeRefresh(f);
		}

		// Bottom
		f = facadeManager.GetFacade(gridX, gridY - 1);

		if (f != null && f.data == data) {
			adjacentSides |= Sides.Bottom;
			QueueFacadeRefresh(f);
		}

		// Left
		f = facadeManager.GetFacade(gridX - 1, gridY);

		if (f != null && f.data == data) {
			adjacentSides |= Sides.Left;
			QueueFacadeRefresh(f);
		}

		// Bottom-left
		f = facadeManager.GetFacade(gridX - 1, gridY - 1);

		if (f != null && f.data == data) {
			adjacentSides |= Sides.BottomLeft;
			QueueFacadeRefresh(f);
		}

		// Bottom-right
		f = facadeManager.GetFacade(gridX + 2, gridY - 1);

		if (f != null && f.data == data) {
			adjacentSides |= Sides.BottomRight;
			QueueFacadeRefresh(f);
		}

		// Top-left
		f = facadeManager.GetFacade(gridX - 1, gridY + 2);

		if (f != null && f.data == data) {
			adjacentSides |= Sides.TopLeft;
			QueueFacadeRefresh(f);
		}

		// Top-right
		f = facadeManager.GetFacade(gridX + 2, gridY + 2);

		if (f != null && f.data == data) {
			adjacentSides |= Sides.TopRight;
			QueueFacadeRefresh(f);
		}
	}

    protected virtual void QueueFacadeRefresh(Facade f)
	{
		// The Unity bool test skips null or destroyed facades. The Contains check ends the mutual
		// CheckSides recursion, since two neighbours would otherwise queue each other forever.
		if (f && !refreshing && !refreshingFacades.Contains(f)) {
			refreshingFacades.Add(f);
			f.CheckSides();
        }
    }

	public static void ProcessRefreshQueue()
	{
		if (!refreshing) {
			// Raising the flag before the loop makes CheckSides inside RefreshSprite skip
			// queueing, because adding to a List during foreach throws InvalidOperationException.
			refreshing = true;

			if (refreshingFacades == null) {
				refreshingFacades = new List<Facade>();
			}

			foreach (Facade f in refreshingFacades) {
				f.RefreshSprite();
			}

			refreshingFacades.Clear();
			refreshing = false;
		}
	}

    protected override void UpdateDrag()
    {
        Vector2 nearestSnapNode = FindNearestNode();

        snapX = (int)nearestSnapNode.x;
        snapY = (int)nearestSnapNode.y;

        // Messages fire only when validity changes; the border colour is set on every call.
        if (IsValidSnapNode(snapX, snapY))
        {
            if (!canSnap)
            {
				Messenger.Broadcast("ValidGridNode");
            }

            canSnap = true;
            ShowBorder("green");
        }
        else
        {
            if (canSnap)
            {
				Messenger.Broadcast("InvalidGridNode");
            }

            canSnap = false;
            ShowBorder("red");
        }
    }

	public void RefreshAdjacent()
	{
		// Covers a 4 by 4 block from one node left of and below the origin to two beyond it,
		// including this facade's own nodes. At (4,12) that is x 3 to 6 and y 11 to 14.
		for (int i = -1; i < 3; i++) {
			for (int j = -1; j < 3; j++) {
				QueueFacadeRefresh(facadeManager.GetFacade(gridX + i, gridY + j));
			}
		}

		ProcessRefreshQueue();
	}

	protected override void OnTimerComplete(string label)
	{
		// MoveTimer hides this renderer and opens the facades menu, HoldTimer goes to the base,
		// and other labels are ignored.
		if (label == "MoveTimer") {
			Messenger.Broadcast("SetCurrentFacade", this);
			Messenger.Broadcast("OpenFacades");
			GetComponent<Renderer>().enabled = false;
        }
		else if (label == "HoldTimer") {
			base.OnTimerComplete(label);
		}
    }

    public void StartDrag()
	{
		StartDrag(true);
		SetSortingLayerName("DragOverUI");
    }

	protected override void CheckOtherInput(GameObject other)
	{
		// A click on any other object except one named Confirm cancels facade placement. The
		// handler then removes itself, so only one click is handled.
		if (other != gameObject && other.name != "Confirm") {
			Messenger.Broadcast("DenyFacades");
			Messenger.Broadcast("OpenBuild");
			Messenger.Broadcast("RefreshBuildMenu");
		}
		
		UICamera.onClick -= CheckOtherInput;
	}

    protected override bool IsValidSnapNode(int x, int y)
    {
		// Bounds check to make sure the facade is within the limits we define.
		// This allows us to expand the hotel later on.
		if (y < GridObject.hotelGrid.buildLimitMinY || y + height - 1 > GridObject.hotelGrid.buildLimitMaxY || x < GridObject.hotelGrid.buildLimitMinX || x + width - 1 > GridObject.hotelGrid.buildLimitMaxX) {
			return false;
		}

        return base.IsValidSnapNode(x, y);
    }

    public void SlideOut()
    {
        // Only the x of the screen's right edge is used. With y kept, the facade moves sideways
        // off screen over 0.25 seconds and is then destroyed.
        Vector3 p = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0));
        p.y = transform.position.y;

        DOTween.To(() => transform.position, p1 => transform.position = p1, p, 0.25f).SetEase(Ease.InQuad).OnComplete(() => {
			Destroy(gameObject);
			Messenger.Broadcast("HideFacadeButtons");
        });
    }
}
