/*
 * Picks a tile sprite for a facade from which neighbouring facades share its data, so a group of
 * identical facades shows as one connected shape. RefreshSprite first recomputes the neighbour
 * mask through CheckSides. It then walks an ordered chain of mask tests where the first match
 * wins, and turns the chosen FacadeTile into a texture index. Taking the facade off the grid
 * resets it to the horizontal tile.
 */
using UnityEngine;

/** 
 * This facade texture dynamically changes depending on what other facade textures are around it.
 */
public class DynamicFacade : Facade
{
	public DynamicFacade()
	{
	}

	/// <summary>
	/// Named combinations of Sides bits for tests on the neighbour mask.
	/// </summary>
	private const Sides all = (Sides.Top | Sides.Right | Sides.Bottom | Sides.Left | Sides.TopLeft | Sides.TopRight | Sides.BottomLeft | Sides.BottomRight);

	private const Sides topRow = (Sides.TopLeft | Sides.Top | Sides.TopRight);
	private const Sides bottomRow = (Sides.BottomLeft | Sides.Bottom | Sides.BottomRight);
	private const Sides leftCol = (Sides.TopLeft | Sides.Left | Sides.BottomLeft);
	private const Sides rightCol = (Sides.TopRight | Sides.Right | Sides.BottomRight);

	private const Sides sides = (Sides.Right | Sides.Left);
	private const Sides caps = (Sides.Top | Sides.Bottom);
	private const Sides allDiagonals = (Sides.TopLeft | Sides.TopRight | Sides.BottomLeft | Sides.BottomRight);
	private const Sides leftDiagonals = (Sides.TopLeft | Sides.BottomLeft);
	private const Sides rightDiagonals = (Sides.TopLeft | Sides.BottomLeft);
	private const Sides bottomDiagonals = (Sides.BottomLeft | Sides.BottomRight);
	private const Sides topDiagonals = (Sides.TopLeft | Sides.TopRight);

    /// <summary>
    /// Replaces the base class's random texture choice, so an unchanged neighbour mask always gives
    /// the same tile.
    /// </summary>
    public override void RefreshSprite()
	{
		// Recomputes adjacentSides first. Inside ProcessRefreshQueue the static refreshing flag is
		// set, so the neighbours found here are not queued again.
		CheckSides();

		// Order matters because the tests overlap. With all eight neighbours set, the all-sides
		// test below matches before the Junction test and gives Vertical. With only diagonal bits
		// set, no branch matches and the current sprite stays.
		if (adjacentSides == Sides.None) {
			// i
			SetSprite(FacadeTile.Horizontal);
		}
		else if ((adjacentSides & sides) != 0 && (adjacentSides & caps) == 0) {
			// Left or Right with neither Top nor Bottom; for example, Left|BottomLeft gives
			// Horizontal.
			SetSprite(FacadeTile.Horizontal);
		}
		else if ((adjacentSides & caps) == caps && (adjacentSides & sides) == 0) {
			// j
			SetSprite(FacadeTile.Vertical);
		}
		else if ((adjacentSides & (Sides.Top | Sides.Left | Sides.Right | Sides.Bottom | Sides.TopLeft | Sides.TopRight | Sides.BottomLeft | Sides.BottomRight)) == (Sides.Top | Sides.Left | Sides.Right | Sides.Bottom | Sides.TopLeft | Sides.TopRight | Sides.BottomLeft | Sides.BottomRight)) {
			// l
			SetSprite(FacadeTile.Vertical);
		}
		else if ((adjacentSides & caps) == caps && (adjacentSides & leftCol) == leftCol && (adjacentSides & Sides.Right) == 0) {
			// k
			SetSprite(FacadeTile.Vertical);
		}
		else if ((adjacentSides & caps) == caps && (adjacentSides & rightCol) == rightCol && (adjacentSides & Sides.Left) == 0) {
			// k
			SetSprite(FacadeTile.Vertical);
		}
		else if ((adjacentSides & Sides.Bottom) != 0 && (adjacentSides & (Sides.Top | Sides.Right | Sides.Left)) == 0) {
			// a
			SetSprite(FacadeTile.TopCap);
		}
		else if ((adjacentSides & Sides.Top) != 0 && (adjacentSides & (Sides.Right | Sides.Bottom | Sides.Left)) == 0) {
			// b
			SetSprite(FacadeTile.BottomCap);
		}
		else if ((adjacentSides & Sides.Bottom) != 0 && (adjacentSides & Sides.Right) != 0 && (adjacentSides & (Sides.Top | Sides.Left)) == 0) {
			// c
			SetSprite(FacadeTile.TopLeftElbow);
		}
		else if ((adjacentSides & Sides.Left) != 0 && (adjacentSides & Sides.Bottom) != 0 && (adjacentSides & (Sides.Top | Sides.Right)) == 0) {
			// d
			SetSprite(FacadeTile.TopRightElbow);
		}
		else if ((adjacentSides & Sides.Top) != 0 && (adjacentSides & Sides.Right) != 0 && (adjacentSides & (Sides.Bottom | Sides.Left)) == 0) {
			// e
			SetSprite(FacadeTile.BottomLeftElbow);
		}
		else if ((adjacentSides & Sides.Top) != 0 && (adjacentSides & Sides.Left) != 0 && (adjacentSides & (Sides.Right | Sides.Bottom)) == 0) {
			// f
			SetSprite(FacadeTile.BottomRightElbow);
		}
		else if ((adjacentSides & (Sides.Top | Sides.Bottom)) == (Sides.Top | Sides.Bottom) && (adjacentSides & Sides.Right) != 0 && (adjacentSides & Sides.Left) == 0) {
			// m
			SetSprite(FacadeTile.TeeRight);
		}
		else if ((adjacentSides & (Sides.Top | Sides.Bottom)) == (Sides.Top | Sides.Bottom) && (adjacentSides & Sides.Right) != 0 && (adjacentSides & (Sides.Left | Sides.TopLeft | Sides.BottomLeft)) == (Sides.Left | Sides.TopLeft | Sides.BottomLeft)) {
			// m
			SetSprite(FacadeTile.TeeRight);
		}
		else if ((adjacentSides & (Sides.Top | Sides.Bottom)) == (Sides.Top | Sides.Bottom) && (adjacentSides & Sides.Left) != 0 && (adjacentSides & Sides.Right) == 0) {
			// n
			SetSprite(FacadeTile.TeeLeft);
		}
		else if ((adjacentSides & (Sides.Top | Sides.Bottom)) == (Sides.Top | Sides.Bottom) && (adjacentSides & Sides.Left) != 0 && (adjacentSides & (Sides.Right | Sides.TopRight | Sides.BottomRight)) == (Sides.Right | Sides.TopRight | Sides.BottomRight)) {
			// n
			SetSprite(FacadeTile.TeeLeft);
		}
		else if ((adjacentSides & (Sides.Left | Sides.Right)) == (Sides.Left | Sides.Right) && (adjacentSides & Sides.Bottom) != 0 && (adjacentSides & Sides.Top) == 0) {
			// o
			SetSprite(FacadeTile.TeeBottom);
		}
		else if ((adjacentSides & (Sides.Left | Sides.Right)) == (Sides.Left | Sides.Right) && (adjacentSides & Sides.Top) != 0 && (adjacentSides & Sides.Bottom) == 0) {
			// p
			SetSprite(FacadeTile.TeeTop);
		}
		else if ((adjacentSides & (Sides.Left | Sides.Right)) == (Sides.Left | Sides.Right) && (adjacentSides & (Sides.Top | Sides.Bottom)) == (Sides.Top | Sides.Bottom)) {
			// q
			SetSprite(FacadeTile.Junction);
		}

    }

    private void SetSprite(FacadeTile tile)
	{
		// The enum value is used directly as an index into textures, so a dynamic facade's texture
		// list must hold its tiles in FacadeTile order.
		SetSprite((int) tile);
	}

	protected override void RemoveFromGrid()
	{
		// The base removal rechecks sides and refreshes neighbours while this facade still has its
		// grid position; the reset comes only after that.
		base.RemoveFromGrid();

		// Off the grid there are no neighbours, so this shows the same tile an empty mask picks.
		SetSprite(FacadeTile.Horizontal);
	}
}
