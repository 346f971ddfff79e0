/*
 * Something that sits on the hex grid at a single VectorHex cell.
 */
namespace QuameVio.BubbleShooter
{
	public interface IGridCell
	{
		VectorHex Position { get; }
	}
}
