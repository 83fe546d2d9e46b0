/*
 * Maps an arrow type to an int: OneOfTripple to 0, LENGTH to its value minus one, any other type
 * to its own value.
 */
namespace Game.Arrows
{
	public class ArrowEnums
	{
		public static int ArrowTypeInt(ArrowTypeEnum arrowType)
		{
			int type = (int)arrowType;

			switch (arrowType)
			{
				case ArrowTypeEnum.OneOfTripple:
					return 0;
				case ArrowTypeEnum.LENGTH:
					return type - 1;
				default:
					return type;
			}
		}
	}
}
