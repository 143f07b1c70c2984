/*
 * Places a draggable object on a HotelGrid that all instances share. SnapToGrid checks bounds and
 * occupancy, positions the object with PositionOnGrid, derives its sorting orders and marks its
 * nodes occupied. Input arrives through OnPress, OnDrag and OnClick. RunHoldTimer, once running,
 * leads through OnTimerComplete to RunMoveTimer, which lifts the object off the grid with
 * RemoveFromGrid and starts a drag. During the drag UpdateDrag recomputes snapX/snapY and the
 * border colour, and Released either confirms the snap or waits for a tap elsewhere through
 * CheckOtherInput. Game state and the selected room are read and announced through Messenger
 * requests and broadcasts.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;
using System.Collections.Generic;

public class GridObject : DragAndPan
{
    #region Params + Members
    /// <summary>
    /// Seconds a press must last before RunHoldTimer reports "HoldTimer". MOVE_TIME is the further
    /// time the pointer must stay over this object before RunMoveTimer reports "MoveTimer".
    /// </summary>
    private const float HOLD_TIME = 0.25f;
    private const float MOVE_TIME = 0.6f;

    /// <summary>
    /// Static, so every grid object uses one grid instance; it is looked up by tag in Awake only
    /// while it is missing.
    /// </summary>
    protected static HotelGrid hotelGrid;
    /// <summary>
    /// True from a successful SnapToGrid or ForceSnap until RemoveFromGrid or Clear; OnDestroy uses
    /// it to decide whether to release nodes.
    /// </summary>
    protected bool onGrid;

    /// <summary>
    /// Result of the last validity check in UpdateDrag or FindSnapNode; SnapToGrid refuses to place
    /// the object while it is false.
    /// </summary>
    public bool canSnap = true;

    /// <summary>
    /// Candidate bottom-left node found while dragging; the parameterless SnapToGrid and Released
    /// both place the object at it.
    /// </summary>
    public int snapX;
    public int snapY;

    /// <summary>
    /// Cleared by RemoveFromGrid and Clear; FindSnapNode tries to place this object on top of each
    /// entry and treats an empty list as no valid snap.
    /// </summary>
    protected List<GridObject> gridObjects;
    /// <summary>
    /// Filled once by SetSortableRenderers during Awake, then used to move renderers between
    /// sorting layers and orders.
    /// </summary>
    protected List<Renderer> sortableRenderers = new List<Renderer>();

    protected int baseSortingOrder;
    protected int innerSortingOrder;

    // Reference to the renderer used to render the colision border when on the grid.
    protected Renderer cachedRenderer;
    bool touched;

    public tk2dSlicedSprite border;

    /// <summary>
    /// Lets values serialized under the old field name "locked" load into this field; while it is
    /// true OnPress and OnDrag ignore input.
    /// </summary>
    [FormerlySerializedAs("locked")]
    /// <summary>
    /// UI only flag, has no logical effect on room placement etc.
    /// </summary>
    public bool lockedToGrid;
    /// <summary>
    /// Footprint in nodes; gridX/gridY hold the bottom-left node, and -1 means the object is not
    /// placed.
    /// </summary>
    public int width;
    public int height;
    public int gridX;
    public int gridY;

    public int cost;

    /// <summary>
    /// Reset on every press down and set by OnDrag, so OnClick and Released can tell a tap from a
    /// drag.
    /// </summary>
    protected bool dragged;
    float holdTimer;
    float moveTimer;

    /// <summary>
    /// Loop conditions of the timer coroutines; clearing one ends its timer without reporting
    /// completion.
    /// </summary>
    protected bool holdRunning;
    protected bool moveRunning;

    public int BaseSortingOrder { get { return baseSortingOrder; } }
    public int InnerSortingOrder { get { return innerSortingOrder; } }

    protected List<Renderer> SortableRenderers
    {
        get { return sortableRenderers; }
    }

    #endregion

    #region Public Methods
    /// <summary>
    /// returns true if we're currently building facades.
    /// If this is the case this will also brodcast an error and bring up the handles.
    /// </summary>
    /// <returns></returns>
    public bool ConstructingFacade()
    {
        HotelState curState = Messenger.Request<HotelState>("GetCurrentState");
        int ghostCount = Messenger.Request<int>("GetFacadeGhostCount");
        // Both conditions must hold: the facade-building state alone, with no ghosts, does not
        // block.
        if (curState == HotelState.BuildingFacades && ghostCount > 0)
        {
            Messenger.Broadcast("PunchFacadeHandles", false);
            Messenger.Broadcast("Error");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Defines whether the collider size changes by a node on snap.
    /// (meaning the world borders don't treat this room as being placed on a single node after being placed on the edge.
    /// </summary>
    protected virtual bool ResizeColliderOnSnap { get { return true; } }

    #endregion

    #region Monobehaviour Methods

    /// <summary>
    /// Gets a list of renderers to sort. in most implementations we grab all the children.
    /// </summary>
    protected virtual void SetSortableRenderers()
    {
        // Passing true includes inactive children, so renderers switched on later are still
        // sorted.
        sortableRenderers.AddRange(transform.GetComponentsInChildren<Renderer>(true));
	}

	protected virtual void Awake()
    {
	    // Unity's null test also treats a destroyed grid as missing, so a replacement grid is
	    // found again by tag.
	    if (!hotelGrid)
        {
		    hotelGrid = GameObject.FindGameObjectWithTag("HotelGrid").GetComponent<HotelGrid>();
	    }

        gridObjects = new List<GridObject>();
        cachedRenderer = GetComponent<Renderer>();
	    // Called from Awake, so an override's list is ready before Start first snaps and sorts.
	    SetSortableRenderers();
    }

	protected virtual void Start()
    {
	    Messenger.AddListener<bool>("ToggleGridObjectListen", ToggleGridObjectListen);
	    // An unplaced object gets a collider 3 nodes wider and 6 taller than its footprint, for
	    // example 7 by 12 nodes for a 4 by 6 room; SnapToGrid shrinks it back when
	    // ResizeColliderOnSnap is true.
	    GetComponent<BoxCollider2D>().size = new Vector2((width + 3) * hotelGrid.nodeSize, (height + 6) * hotelGrid.nodeSize);
	    // A gridX already set in the inspector or by loading places the object at startup; -1
	    // leaves it off the grid.
	    if (gridX > -1)
        {
		    SnapToGrid(gridX, gridY);
	    }
    }

    #endregion

    #region On Grid

    /// <summary>
    /// Attempts to snap to the grid with its currently defined snap variables.
    /// </summary>
    /// <returns></returns>
	public bool SnapToGrid()
    {
		return SnapToGrid(snapX, snapY);
	}

    /// <summary>
    /// Returns true on successful snap.
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public virtual bool SnapToGrid(int x, int y)
    {
        // The whole footprint must fit: on a 20-node-wide grid a 4-wide object can start at x 0 to
        // 16, since 16 + 4 − 1 = 19.
        if (x > -1 && y > -1 && x + width - 1 < hotelGrid.width && y + height - 1 < hotelGrid.height && canSnap)
        {
            // The collider shrinks before the occupancy test, so it keeps footprint size even if
            // the next check fails.
            if (ResizeColliderOnSnap)
            {
                float nodeSize = hotelGrid.nodeSize;
                GetComponent<BoxCollider2D>().size = new Vector2(width * nodeSize, height * nodeSize);
            }

            if (!hotelGrid.IsRangeOccupied(x, y, width, height))
            {
                HideBorder();
                PositionOnGrid(x, y);
                gridX = x;
                gridY = y;
                // Only the object is passed, so gridX/gridY are updated first.
                hotelGrid.SetNodeOccupied(this, true);

                onGrid = true;
                // Once snapped, the object no longer follows drags until a new StartDrag.
                draggable = false;
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Snaps this grid object to the grid without explicitly informing the grid.
    /// </summary>
    /// <param name="x"></param>
	/// <param name="y"></param>
	protected void ForceSnap(int x, int y)
    {
        // Unlike SnapToGrid there is no bounds or occupancy check and no node is marked, yet
        // UnoccupyNodes and OnDestroy will still release nodes for it because gridX and onGrid are
        // set.
        HideBorder();
        PositionOnGrid(x, y);
        gridX = x;
        gridY = y;

        onGrid = true;
        draggable = false;
    }

    /// <summary>
    /// Moves this object onto the given grid node and refreshes its sorting order.
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    public void PositionOnGrid(int x, int y)
    {
        if (x > -1 && y > -1)
        {
            float nodeSize = hotelGrid.nodeSize;
            Vector3 nodePos = hotelGrid.GetNodePosition(x, y);
            // Moves the transform by (size − 1) / 2 nodes from node (x, y) so it sits at the
            // middle of the footprint; a width of 4 with nodeSize 1 adds 1.5.
            nodePos.x += nodeSize * (width / 2f) - nodeSize / 2f;
            nodePos.y += nodeSize * (height / 2f) - nodeSize / 2f;

            transform.position = nodePos;
            // Depth is fixed at -1 whatever GetNodePosition returned.
            transform.position = new Vector3(transform.position.x, transform.position.y, -1);
        }
        // Sorting is refreshed even for negative coordinates, where the position is left
        // unchanged; baseSortingOrder is derived from the grid position first because
        // RefreshSortingOrder reads it.
        RefreshBaseSortingOrder(x, y);
        RefreshSortingOrder(x,y);
    }

    /// <summary>
    /// updates the inner seeding for result sorting order within the grid hierarchy.
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    public virtual void RefreshBaseSortingOrder(int x, int y)
    {
        //seed the sorting order with physical location information.
        baseSortingOrder = int.MinValue + ((y + height - 32) * 100 + (x + width));
	}

    public virtual void RefreshSortingOrder(int x, int y)
    {
        // The object's own renderer gets the base order plus 10; the loop then puts every sortable
        // renderer on the Default layer and gives each one, except one named "BuildingName", the
        // base order.
        cachedRenderer.sortingOrder = baseSortingOrder + 10;

		foreach (Renderer rend in SortableRenderers)
		{
			rend.sortingLayerName = "Default";
			if (rend.name != "BuildingName")
			{
				rend.sortingOrder = baseSortingOrder;
			}
		}
    }

    /// <summary>
    /// Removes this grid object from the grid and locks it into the entity system.
    /// </summary>
    protected virtual void RemoveFromGrid()
    {
        float nodeSize = hotelGrid.nodeSize;
        // Order matters here: SetCurrentRoom makes Pressed and Released treat this object as the
        // room being moved, and UnoccupyNodes frees the old cells before FindSnapNode checks them,
        // so the object's own footprint does not block its search.
        gridObjects.Clear();
        Messenger.Broadcast<GridObject>("SetCurrentRoom", this);
        Messenger.Broadcast("DestroyStilts");
        Messenger.Broadcast("DisableDrag");
        onGrid = false;
        // While lifted, the collider grows to 1.33 times the width and twice the height in nodes,
        // making the dragged room easier to hold.
        GetComponent<BoxCollider2D>().size = new Vector2(width * 1.33f * nodeSize, height * 2f * nodeSize);
        UnoccupyNodes();
        SetSortingLayerName("DragOverUI");
        StartedDrag();
        FindSnapNode();
    }

	protected virtual void SetSortingLayerName(string layer)
	{
		foreach (Renderer rend in sortableRenderers)
			rend.sortingLayerName = layer;
	}

	public void CreateStilts() { }

    /// <summary>
    /// Takes this object off the grid and resets its grid position.
    /// </summary>
    public void Clear()
    {
        // UnoccupyNodes only acts while gridX > -1, so the nodes are released before the
        // coordinates are reset to -1.
        onGrid = false;
        gridObjects.Clear();

        UnoccupyNodes();
        gridX = -1;
        gridY = -1;
    }

    public void UnoccupyNodes()
    {
        if (gridX > -1) hotelGrid.SetNodeOccupied(this, false);
    }

    public void DestroyStilts() {}

    #endregion

    #region Input Handling
    protected virtual void OnPress(bool isDown)
    {
        // Every new press starts as a tap; a following OnDrag turns it into a drag.
        if (isDown) dragged = false;
        if (!lockedToGrid)
        {
            GridObject currentRoom = Messenger.Request<GridObject>("GetCurrentRoom");
            HotelState currentState = Messenger.Request<HotelState>("GetCurrentState");
            if (isDown)
            {
                // Presses with more than one touch are ignored, leaving multi-finger gestures to
                // other handlers.
                if (UICamera.touchCount == 1)
                {
                    Pressed(currentRoom, currentState);
                }
            }
            else
            {
                Released(currentRoom, currentState);
            }
        }
    }

    /// <summary>
    /// A click that ends a drag is swallowed.
    /// </summary>
    void OnClick() { if (!dragged) Clicked(); }

    /// <summary>
    /// Called when the tap on this object is considered valid by the UI.
    /// </summary>
    protected virtual void Clicked()
    {
    }

    protected virtual void StartedDrag() { }
    protected virtual void EndedDrag() { }

    /// <summary>
    /// Callback from OnPress when the input type is a Press and we've determined the target.
    /// </summary>
    /// <param name="currentRoom"></param>
    /// <param name="currentState"></param>
    protected virtual void Pressed(GridObject currentRoom, HotelState currentState)
    {
        touched = true;

        // The selected room starts dragging while rooms are being moved or facades built; in other
        // states, pressing a placed room or any press during RoomSelected or BuildingFacades only
        // shows the border renderer.
        if (currentRoom == this && currentState != HotelState.Painting &&
            (currentState == HotelState.MovingRoom || currentState == HotelState.BuildingFacades))
        {
            SetSortingLayerName("DragOverUI");
            Messenger.Broadcast("DisableDrag");
            StartDrag(true, gridX < 0);
        }
        else if ((onGrid && currentState == HotelState.Default) || currentState == HotelState.RoomSelected ||
            currentState == HotelState.BuildingFacades)
        {
            cachedRenderer.enabled = true;
        }

    }

    protected virtual void Released(GridObject currentRoom, HotelState currentState)
    {
        touched = false;
        // A plain tap on a placed object cancels both timers and gives dragging back to the
        // camera.
        if (onGrid && !dragged)
        {
            holdRunning = false;
            moveRunning = false;

            Messenger.Broadcast("EnableDrag");
        }
        else if (currentRoom == this)
        {
            StopDrag();

            Messenger.Broadcast("EnableDrag");
            Messenger.Broadcast("RoomReleased");

            // A room that was never placed (both coordinates negative) opens its confirmation at
            // the sign anchor and listens for taps elsewhere, which deny the placement.
            if (currentState == HotelState.MovingRoom && gridX < 0 && gridY < 0)
            {
                Messenger.Broadcast<Transform>("OpenRoomConfirm", ((BuildableRoom)currentRoom).signAnchor);

                if (canSnap)
                {
                    Messenger.Broadcast("NewRoomPlacedValid");
                    Messenger.Broadcast<BuildableRoom>("ShowRoomHandles", this as BuildableRoom);
                }

                UICamera.onClick += CheckOtherInput;
            }

            if (canSnap)
            {
                // A room that already has grid coordinates confirms the snap; otherwise it is only
                // moved to the last snap position, and no nodes are marked occupied.
                if (gridX > -1 && gridY > -1)
                {
                    Messenger.Broadcast("ConfirmRoomSnap");
                    EndedDrag();
                }
                else
                {
                    //place it wherever the snap position is last known
                    PositionOnGrid(snapX, snapY);
                }
            }
            else
            {
                UICamera.onClick += CheckOtherInput;
            }

            cachedRenderer.enabled = false;
        }
        cachedRenderer.enabled = false;
    }

    /// <summary>
    /// Lets other code turn listening for outside taps on and off through the
    /// "ToggleGridObjectListen" message.
    /// </summary>
    void ToggleGridObjectListen(bool value)
    {
        if (value)
        {
            UICamera.onClick += CheckOtherInput;
        }
        else
        {
            UICamera.onClick -= CheckOtherInput;
        }
    }

    protected virtual void CheckOtherInput(GameObject other)
    {
        // Unity's == reports a destroyed object as null, while the static UICamera.onClick still
        // holds this delegate, so the handler removes itself.
        if (this == null)
        {   
            UICamera.onClick -= CheckOtherInput;
        }
        else if (Input.touchCount <= 1 && other != gameObject && other.name != "Confirm")
        {
            foreach (UIRoot root in UIRoot.list)
            {
                if (other.transform.IsChildOf(root.transform)) return;
            }

            Messenger.Broadcast("DenyRoomSnap");
            Messenger.Broadcast("HideRoomHandles");
            UICamera.onClick -= CheckOtherInput;
        }
    }

    protected virtual void OnDrag(Vector2 delta)
    {
        // Marks the gesture as a drag; for a placed object it also cancels the hold timer and
        // hides the border renderer.
        dragged = true;

        if (!lockedToGrid)
        {
            if (onGrid)
            {
                holdRunning = false;
                cachedRenderer.enabled = false;
            }
        }
        
    }

    /// <summary>
    /// Handles completion of the hold and move timers.
    /// </summary>
    /// <param name="label"></param>
    protected virtual void OnTimerComplete(string label)
    {
        // MoveTimer, the second stage, lifts the object off the grid and starts dragging it;
        // HoldTimer, the first stage, shows feedback, starts the move timer and stops the camera
        // from dragging.
        if (label == "MoveTimer")
        {
            HotelState curState = Messenger.Request<HotelState>("GetCurrentState");
            RemoveFromGrid();
            StartDrag(true, false);
            cachedRenderer.enabled = false;
        }
        else if (label == "HoldTimer")
        {
            Messenger.Broadcast("ShowMIA");
            StartCoroutine(RunMoveTimer());
            Messenger.Broadcast("DisableDrag");
        }
    }

    #endregion

    #region Drag Methods

    protected override void UpdateDrag()
    {
        // Runs on each drag update: the nearest even node becomes the snap candidate.
        Vector2 node = FindNearestNode();
        snapX = (int)node.x;
        snapY = (int)node.y;

        if (IsValidSnapNode(snapX, snapY))
        {
            // Valid and invalid messages are broadcast only when canSnap changes, not on every
            // update.
            if (!canSnap) { Messenger.Broadcast("ValidGridNode"); }

            canSnap = true;
            ShowBorder("green");
        }
        else
        {
            if (canSnap) { Messenger.Broadcast("InvalidGridNode"); }

            canSnap = false;
            ShowBorder("red");

            // An invalid position also reopens the room confirmation at the sign anchor.
            BuildableRoom room = (BuildableRoom)this;
            Messenger.Broadcast<Transform>("OpenRoomConfirm", room.signAnchor);
        }
    }

    /// <summary>
    /// Finds a snapping position relative to the gridobject retrieved from the current hotel grid.
    /// </summary>
    protected virtual void FindSnapNode()
    {
        bool check = true;

        if (gridObjects.Count > 0)
        {
            float nodeSize = hotelGrid.nodeSize;

            // Sorted by top edge (gridY + height) ascending, so the lowest surface that accepts
            // this object wins.
            gridObjects.Sort((a, b) => { return (a.gridY + a.height).CompareTo(b.gridY + b.height); });

            GridObject temp = null;

            for (int i = 0; i < gridObjects.Count; i++)
            {
                temp = gridObjects[i];
                // Horizontal distance between the two centres, in whole nodes.
                int offsetX = (int)((transform.position.x - temp.transform.position.x) / nodeSize);

                snapY = temp.gridY + temp.height;
                // Centres this object over temp and then shifts it by that distance: with temp at
                // gridX 4, width 6, this width 4 and offsetX 1, snapX = 4 + 3 + (1 − 2) = 6.
                snapX = temp.gridX + temp.width / 2 + (offsetX - width / 2);

                // Keeps at least two columns resting on temp: for that example the range is 2 to
                // 8, and x = 2 covers columns 2–5, sharing 4–5.
                snapX = Mathf.Clamp(snapX, temp.gridX - width + 2, temp.gridX + temp.width - 2);

                // Snap coordinates are kept even, matching FindNearestNode, so placements fall on
                // a two-node lattice.
                if (snapY % 2 != 0) { snapY++; }
                if (snapX % 2 != 0) { snapX--; }

                check = IsValidSnapNode(snapX, snapY);

                if (!check)
                {
                    // If the aligned position is invalid, tries x from two nodes left to two nodes
                    // right on the same row, clamped and evened the same way, and keeps the first
                    // valid one.
                    for (int spaceToSearch = -2; spaceToSearch <= 2; spaceToSearch++)
                    {
                        int tempX = snapX + spaceToSearch;
                        tempX = Mathf.Clamp(tempX, temp.gridX - width + 2, temp.gridX + temp.width - 2);

                        if (tempX % 2 != 0) { tempX--; }

                        check = IsValidSnapNode(tempX, snapY);

                        if (check)
                        {
                            snapX = tempX;
                            break;
                        }
                    }

                    if (check)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
        }
        else
        {
            // With no objects to rest on there is nothing to snap onto, so the border turns red.
            check = false;
        }

        if (check)
        {
            canSnap = true;
            ShowBorder("green");
        }
        else
        {
            canSnap = false;
            ShowBorder("red");
        }
    }

    /// <summary>
    /// Searches for the nearest location to snap this gridobject to, will return the best estimate
    /// as if the gridObject were compressed into the 0,0 node.
    /// </summary>
    /// <returns></returns>
    protected virtual Vector2 FindNearestNode()
    {
        Vector2 pos = transform.position;
        // Moves from the object's centre to its bottom-left corner before asking the grid for the
        // nearest node.
        pos.x -= width / 2f * hotelGrid.nodeSize;
        pos.y -= height / 2f * hotelGrid.nodeSize;

        Vector2 node = hotelGrid.GetClosestNode(pos);

        // Odd indices round up to even, so node (5, 3) becomes (6, 4).
        if (node.x % 2f != 0) { node.x++; }
        if (node.y % 2f != 0) { node.y++; }

        return node;
    }

    /// <summary>
    /// Is this given snap location valid?
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    protected virtual bool IsValidSnapNode(int x, int y)
    {
        // Valid only if the footprint is inside the grid, all its nodes are free, and at least one
        // node in the row directly below the footprint is occupied, so the object must rest on
        // something.
        if (x + width - 1 < hotelGrid.width && y + height - 1 < hotelGrid.height && x >= 0 && y >= 0)
        {
            for (int i = x; i < x + width; i++)
            {
                for (int j = y; j < y + height; j++)
                {
                    if (hotelGrid.IsNodeOccupied(i, j))
                    {
                        return false;
                    }
                }
            }

            int below = y - 1;
            for (int i = x; i < x + width; i++)
            {
                if (hotelGrid.IsNodeOccupied(i, below))
                {
                    return true;
                }
            }
        }
        return false;
    }

    #endregion

    #region Leftover Border/Feedback Bits

    public virtual void ShowBorder(string colour)
    {
        // The sprite name is built from the colour word, so "green" selects "room_select_green".
        border.gameObject.SetActive(true);
        border.SetSprite(string.Format("room_select_{0}", colour));
    }

    public void HideBorder()
    {
        if (border) border.gameObject.SetActive(false);
    }

    #endregion
    #region Persistence Methods
    public virtual void Save(bool toDisk = false)
    {
        // Stored under the GameObject's name as "width,height,gridX,gridY", for example
        // "4,6,10,2".
        string info = width + "," + height + "," + gridX + "," + gridY;

        Messenger.Broadcast("SetString", name, info);
    }
    #endregion

    #region Unity Events

    protected virtual void OnDestroy()
    {
        // Releasing the nodes here stops a destroyed object from leaving grid cells marked
        // occupied.
        if (onGrid)
        {
            hotelGrid.SetNodeOccupied(this, false);
            gridX = -1;
            gridY = -1;
        }
    }

    #endregion

    public GameObject CreateCallout()
    {
        // Reuses an existing child named "NewRoomCallout", so repeated calls leave one callout.
        Transform existing = transform.Find("NewRoomCallout");

        if (existing)
        {
            return existing.gameObject;
        }

        Callout c = (Callout)Instantiate(Resources.Load<Callout>("BuildingIndicator"));
        c.name = "NewRoomCallout";
        c.transform.parent = transform;
        // height / 6 is integer division: a height of 12 puts the callout 3.66 units up.
        c.transform.localPosition = Vector3.up * 1.83f * (height / 6);
        Utils.SetLocalZ(c.transform, -20f);
        c.owner = gameObject;
        Utils.SetLayer("GameUI", c.transform);

        return c.gameObject;
    }

    public void DestroyCallout()
    {
        Transform existing = transform.Find("NewRoomCallout");
        if (existing)
        {
            Destroy(existing.gameObject);
        }
    }

    #region Coroutines
    protected IEnumerator RunHoldTimer()
    {
        holdTimer = 0f;
        holdRunning = true;
        // Adds frame time until HOLD_TIME is reached; Released or OnDrag clearing holdRunning ends
        // the loop without firing.
        while (holdRunning && holdTimer < HOLD_TIME)
        {
            holdTimer += Time.deltaTime;
            yield return null;
        }
        if (holdRunning)
        {
            OnTimerComplete("HoldTimer");
            holdRunning = false;
        }
    }

    protected IEnumerator RunMoveTimer()
    {
        moveTimer = 0f;
        moveRunning = true;
        while (moveRunning && moveTimer < MOVE_TIME)
        {
            moveTimer += Time.deltaTime;
            // Moving the pointer off this object cancels the move stage.
            if (UICamera.hoveredObject != gameObject) moveRunning = false;
            yield return null;
        }
        if (moveRunning)
        {
            OnTimerComplete("MoveTimer");
            moveRunning = false;
        }
    }
    #endregion

}
