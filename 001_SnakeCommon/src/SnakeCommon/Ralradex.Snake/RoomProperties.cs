/*
 * Holds short string keys for room settings as static readonly fields: map width and height, sync
 * area size, scoring multipliers, speed mapping, turbo factor and maximum snake length.
 */
namespace Ralradex.Snake
{
	public class RoomProperties
	{
		public static readonly string MapWidth = "mw";
		public static readonly string MapHeight = "mh";
		public static readonly string SyncAreaSize = "sas";

		// Scoring parameters
		public static readonly string ScoringMultipliers = "scmp";


		// Speed parameters
		public static readonly string SnakeSpeedMapping = "sspdm";
		public static readonly string TurboSpeedFactor = "tbosf";

		// Other parameters
		public static readonly string MaxSnakeLength = "msl";
	}
}
