using UnityEngine;

/// <summary>
/// This class is attached to each node in the grid, includes metadata
/// on if the node is occupied and routines to handle the occupation of
/// the individual units.
/// </summary>
public class GridNode : MonoBehaviour
{
    #region Params + Members
    // Private Variables
    private bool isOccupied;
    // GameObject that is (partially) occupying this node
    private GridObject gridObject;
    // Colour sprite attached to this node (to show if it is occupied or not)
    private SpriteRenderer sprite;

    #endregion

    #region Unity Methods
    // Use this for initialization
    void Start()
    {
        // Fetched in Start, so SetOccupied or SetUnoccupied calls made before Start skip the
        // colour change; the null checks guard that.
        sprite = GetComponentInChildren<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update() { }
    #endregion

    #region Methods
    /// <summary>
    /// Sets the given node as being occupied by a gridobject with references.
    /// </summary>
    /// <param name="go"></param>
    public void SetOccupied(GridObject go)
    {
        gridObject = go;
        isOccupied = true;
        if (sprite)
        {
            // Translucent red marks the node as occupied.
            sprite.color = new Color(1, 0, 0, 0.5f);
        }
    }

    /// <summary>
    /// Sets the given node as being unoccupied and removes
    /// all references to the previously occupied gridobject.
    /// </summary>
    public void SetUnoccupied()
    {
        isOccupied = false;
        // Clears the occupant reference, so GetGridObject returns null after this.
        gridObject = null;
        if (sprite)
        {
            // Translucent green marks the node as free.
            sprite.color = new Color(0, 1, 0, 0.5f);
        }
    }
    
    /// <summary>
    /// gets whether the node is currently occupied.
    /// </summary>
    /// <returns></returns>
    public bool IsOccupied()
    {
        return isOccupied;
    }

    /// <summary>
    /// gets the gridobject currently at this node.
    /// </summary>
    /// <returns></returns>
    public GridObject GetGridObject()
    {
        return gridObject;
    }

    #endregion

}
