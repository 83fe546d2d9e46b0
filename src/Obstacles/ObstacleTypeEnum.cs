namespace Obstacles
{
	public enum ObstacleTypeEnum
	{
		Cube,
		Circle,
		Heart,
		Hexagon,
		Triangle,
		Apple,
		Cross,
		Star,
		Bomb,
		Arrows,
		ArrowFire,
		ArrowElectro,
		Skull,
		Wall,
		HorixontalMove,
		BigHorixontalMove,
		/// <summary>
		/// LENGTH equals 16, the count of obstacle types; keep it last.
		/// </summary>
		LENGTH
	}
}
