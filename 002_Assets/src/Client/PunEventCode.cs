namespace Ralradex.Snake.Client
{
	// Photon's own event codes the client reacts to
	public enum PunEventCode : byte
	{
		NEW_MASTER_CLIENT = 229,	// room list update in the lobby
		MASTER_CLIENT_LEFT = 230,	// room list in the lobby
		PROPERTIES_CHANGED = 253,
		PLAYER_LEFT = 254
	}
}
