namespace Ralradex.Snake.Client
{
	// Keys of the spawn request sent to the game server
	public enum EventParam : byte
	{
		Nickname = 1
	}
}
