/*
 * Plinko delegate whose handlers receive the Peg that was hit.
 */
namespace Plinko
{
	public delegate void OrangeHit(Peg peg);
}
