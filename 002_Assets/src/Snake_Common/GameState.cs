public enum GameState
{
	Unconnected,
	Connecting,
	Playing,
	GameOver,
	Disconnecting
}
