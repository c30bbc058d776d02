
/*
 * Defines a callback type for any method that takes one Grid and returns nothing.
 */
namespace IXMETRA.Coord
{
	public delegate void GridHandler(Grid grid);
}
