// Stand-in for the Facebook Unity SDK (Facebook, Facebook.Unity): the game only imports the namespaces, it calls nothing.
namespace Facebook.Unity
{
	public static class FB
	{
	}
}
