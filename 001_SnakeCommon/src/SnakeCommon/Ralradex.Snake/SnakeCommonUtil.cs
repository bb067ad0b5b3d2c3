/*
 * Defines byte-sized enums for debugger operations, death causes and directions, plus a FoodTypes
 * enum, and converts a direction vector into one of four directions.
 */
namespace Ralradex.Snake
{
	public enum DebuggerOperations : byte
	{
		Log,
		DrawBox,
		DrawArrow,
		Custom
	}

	public enum FoodTypes
	{
		Regular,
		Gold
	}

	public enum SnakeDeathCause : byte
	{
		None = 0,
		HitOtherSnake = 1,
		HitMapBounds,
		HitOthersHead,
		HitSelf,
		Other,
		WaterPool
	}

	public enum SnakeDirection : byte
	{
		Up = 0,
		Right = 1,
		Down = 2,
		Left = 3,
		Count = 4,
		None = 5,
		Boost = 6
	}

	public class SnakeCommonUtil
	{
		public static SnakeDirection ToSnakeDirection(float directionX, float directionY)
		{
			// Tests run in the order Up, Right, Down, Left with a 0.9 threshold, so (0.95, 0.95)
			// gives Up and (0.5, 0.5) gives None.
			if (directionY >= 0.9f)
			{
				return SnakeDirection.Up;
			}
			else if (directionX >= 0.9f)
			{
				return SnakeDirection.Right;
			}
			else if (directionY <= -0.9f)
			{
				return SnakeDirection.Down;
			}
			else if (directionX <= -0.9f)
			{
				return SnakeDirection.Left;
			}

			return SnakeDirection.None;
		}
	}
}
