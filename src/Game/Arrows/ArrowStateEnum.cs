/*
 * Arrow states; Unused comes first, so it is the default value.
 */
namespace Game.Arrows
{
	public enum ArrowStateEnum
	{
		Unused,
		Loaded,
		Shoted,
		HittedWall,
		HittedObstacle
	}
}
