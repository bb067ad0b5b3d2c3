// Stand-in for the Fabric SDK (Fabric.Runtime, crash reporting): nothing is reported.
using UnityEngine;

namespace Fabric.Runtime
{
	public static class Fabric
	{
		public static void Initialize()
		{
			Debug.Log("Fabric: initialised (crash reporting stand-in, nothing is sent)");
		}
	}
}
