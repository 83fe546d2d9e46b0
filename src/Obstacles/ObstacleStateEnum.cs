/*
 * Obstacle states; Unused comes first, so it is the default value.
 */
namespace Obstacles
{
	public enum ObstacleStateEnum
	{
		Unused,
		Spawned,
		Hooked,
		Hitted,
		WaitingForShow
	}
}
