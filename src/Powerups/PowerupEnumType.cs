/*
 * Powerup kinds, None being the default; LENGTH is eight, counting None.
 */
namespace Powerups
{
	public enum PowerupEnumType
	{
		None,
		TrippleArrows,
		Skull,
		Bomb,
		Wall,
		Electric,
		Fire,
		Star,
		LENGTH
	}
}
