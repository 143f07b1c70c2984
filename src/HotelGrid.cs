/*
 * Tracks which cells of a width-by-height hotel grid are occupied, using a bit matrix for quick
 * checks plus an array holding the GridObject in each cell. Placing or removing a GridObject marks
 * every cell it covers and passes its two opposite corners to SetGridRange. SetGridRange keeps a
 * bounding box (minX..maxX, minY..maxY) of occupied cells in rows 6 and up, starting at the grid
 * centre. Other code reads that box through the GetGridRangeX and GetGridRangeY requests. The
 * class also converts between cell indices and world positions using the grid's transform and
 * nodeSize.
 */
using UnityEngine;

public class HotelGrid : MonoBehaviour
{
    /// <summary>
    /// width and height are overwritten in Awake by the HotelGridWidth and HotelGridHeight
    /// properties.
    /// </summary>
    public int width;
    public int height;
    public float nodeSize;

    BitMatrix occupiedGrid;
    GridObject[,] gridOccupants;

    int minX, maxX, minY, maxY;
    public int buildLimitMinX, buildLimitMaxX, buildLimitMinY, buildLimitMaxY;

    void Awake()
    {
        width = Messenger.Request<int>("GetIntProperty", "HotelGridWidth");
        height = Messenger.Request<int>("GetIntProperty", "HotelGridHeight");

        occupiedGrid = new BitMatrix(width, height);
        gridOccupants = new GridObject[width, height];

        // The bounding box starts as the centre cell; for example, a 40 by 30 grid starts at 20,
        // 15.
        minX = maxX = width / 2;
        minY = maxY = height / 2;

        Messenger.AddListener<Vector2>("GetGridRangeX", GetRangeX);
        Messenger.AddListener<Vector2>("GetGridRangeY", GetRangeY);

        buildLimitMinX = Messenger.Request<int>("GetIntProperty", "BuildLimit_x_min");
        buildLimitMaxX = Messenger.Request<int>("GetIntProperty", "BuildLimit_x_max");
        buildLimitMinY = Messenger.Request<int>("GetIntProperty", "BuildLimit_y_min");
        buildLimitMaxY = Messenger.Request<int>("GetIntProperty", "BuildLimit_y_max");
    }

    public bool IsNodeOccupied(int x, int y)
    {
        // Cells outside the grid count as occupied, so placement checks treat the edge like a
        // filled cell.
        if (x < 0 || y < 0 || x >= width || y >= height) return true;
        return occupiedGrid[x, y];
    }

    /// <summary>
    /// Returns true only if every cell in the rectangle is occupied, and false at the first free
    /// one; a zero-size rectangle returns true. The width and height parameters hide the grid's
    /// fields here.
    /// </summary>
    public bool IsRangeOccupied(int x, int y, int width, int height)
    {
        for (int i = x; i < x + width; ++i)
        {
            for (int j = y; j < y + height; ++j)
            {
                if (IsNodeOccupied(i, j) == false)
                    return false;
            }
        }

        return true;
    }

    public void SetNodeOccupied(GridObject obj, bool occupied)
    {
        // Cells past the grid's right or top edge are skipped; the occupant array is kept in step
        // with the occupied flag.
        for (int i = obj.gridX; i < obj.width + obj.gridX && i < width; ++i)
        {
            for (int j = obj.gridY; j < obj.height + obj.gridY && j < height; ++j)
            {
                SetNodeOccupied(i, j, occupied);

                if (occupied)
                    gridOccupants[i, j] = obj;
                else
                    gridOccupants[i, j] = null;
            }
        }

        // Only the bottom-left and top-right corners are passed to SetGridRange.
        SetGridRange(obj.gridX, obj.gridY, occupied);
        SetGridRange(obj.gridX + obj.width - 1, obj.gridY + obj.height - 1, occupied);
    }

    public void SetNodeOccupied(int x, int y, bool occupied)
    {
        occupiedGrid[x, y] = occupied;
    }

    public void SetGridRange(int x, int y, bool occupied)
    {
        // Rows below 6 never change the bounding box.
        if (y >= 6)
        {
            if (occupied)
            {
                // Growing only widens the box: while minX <= maxX, an x below minX cannot also be
                // above maxX.
                if (x < minX)
                    minX = x;
                else if (x > maxX)
                    maxX = x;

                if (y < minY)
                    minY = y;
                else if (y > maxY)
                    maxY = y;
            }
            else
            {
                // Removing an edge column collapses that edge onto the opposite one and scans
                // inward from the removed column, stopping at the first column with an occupied
                // cell in minY..maxY. For example, with minX 3 and maxX 9, clearing x = 3 sets
                // minX to 9, and the first occupied column among 3..9 then becomes minX; if none
                // is found, minX stays 9.
                if (x == minX)
                {
                    minX = maxX;
                    for (int a = x; a <= maxX && minX == maxX; ++a)
                    {
                        for (int b = minY; b <= maxY; ++b)
                        {
                            if (IsNodeOccupied(a, b))
                            {
                                minX = a;
                                break;
                            }
                        }
                    }
                }
                else if (x == maxX)
                {
                    maxX = minX;
                    for (int a = x; a >= minX && maxX == minX; --a)
                    {
                        for (int b = minY; b <= maxY; ++b)
                        {
                            if (IsNodeOccupied(a, b))
                            {
                                maxX = a;
                                break;
                            }
                        }
                    }
                }

                // Rows use the same rescan, walking y and checking each column between the updated
                // minX and maxX.
                if (y == minY)
                {
                    minY = maxY;
                    for (int a = y; a <= maxY && minY == maxY; ++a)
                    {
                        for (int b = minX; b <= maxX; ++b)
                        {
                            if (IsNodeOccupied(b, a))
                            {
                                minY = a;
                                break;
                            }
                        }
                    }
                }
                else if (y == maxY)
                {
                    maxY = minY;
                    for (int a = y; a >= minY && maxY == minY; --a)
                    {
                        for (int b = minX; b <= maxX; ++b)
                        {
                            if (IsNodeOccupied(b, a))
                            {
                                maxY = a;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    public Vector3 GetNodePosition(int x, int y)
    {
        // Cell (x, y) sits x times nodeSize and y times nodeSize from the grid's origin, with no
        // bounds check.
        return transform.position + new Vector3(x * nodeSize, y * nodeSize, 0f);
    }

    public Vector2 GetClosestNode(Vector2 v)
    {
        // Rounds the offset to the nearest cell; for example, with nodeSize 2, an offset of 7
        // gives 3.5, which rounds to 4.
        int x = Mathf.RoundToInt((v.x - transform.position.x) / nodeSize);
        int y = Mathf.RoundToInt((v.y - transform.position.y) / nodeSize);

        // The clamp allows width and height themselves, one past the last index.
        x = Mathf.Clamp(x, 0, width);
        y = Mathf.Clamp(y, 0, height);

        return new Vector2(x, y);
    }

    public Vector2 GetRangeX() { return new Vector2(minX, maxX); }
    public Vector2 GetRangeY() { return new Vector2(minY, maxY); }

    public GridObject GetGridOccupant(int x, int y)
    {
        return gridOccupants[x, y];
    }

    /// <summary>
    /// Keeps the flag and the occupant in step but does not update the bounding box.
    /// </summary>
    public void SetGridOccupant(int x, int y, GridObject occupant)
    {
        gridOccupants[x, y] = occupant;
        occupiedGrid[x, y] = (occupant != null);
    }
}
