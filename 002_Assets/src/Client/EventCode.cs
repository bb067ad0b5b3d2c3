namespace Ralradex.Snake.Client
{
	// Custom Photon event codes of the snake game server (client -> server and server -> client)
	public enum EventCode : byte
	{
		SerializePlayer = 1,	// executed as the snake's DirChangeEvent (SnakePlayer)
		SpawnPlayer = 2,
		PlayerDies = 3,		// executed as the snake's ResurrectionEvent (SnakePlayer)
		SpawnFood = 4,
		SpawnCoin = 6,
		SnakePickupCoin = 7,
		SnakeScore = 9,
		RoomRankingUpdate = 10,
		PlayerRankUpdate = 11,
		SwitchActorId = 12,
		DebugInfo = 13,
		ConnectDebugger = 14,
		ExecCommand = 15
	}
}
