// Stand-in for the cross-promotion SDK (Crosspromo.Internal): the game only imports the namespace, it calls nothing.
namespace Crosspromo.Internal
{
	public static class CrosspromoSdk
	{
	}
}
