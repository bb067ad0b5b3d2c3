namespace Ralradex.Snake.Client
{
	public enum ServerLocation
	{
		LocalNetwork,
		Cloud
	}
}
