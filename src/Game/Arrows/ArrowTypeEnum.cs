/*
 * Arrow kinds; LENGTH stays last, so its value counts the four kinds.
 */
namespace Game.Arrows
{
	public enum ArrowTypeEnum
	{
		Normal,
		Fire,
		Electro,
		OneOfTripple,
		LENGTH,
	}
}
