/*
 * Logging wrappers over Unity's Debug, marked Conditional("DEBUG"). Without that symbol, the calls
 * are removed from builds, and their arguments are not evaluated.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Ralradex.Core
{
	public static class DebugUtil
	{	
		[Conditional("DEBUG")]
		public static void Log(object obj) 
		{
			Debug.Log(obj);
		}

		[Conditional("DEBUG")]
		public static void LogError(object obj) 
		{
			Debug.LogError(obj);
		}

		[Conditional("DEBUG")]
		public static void LogWarning(object obj)
		{
			Debug.LogWarning(obj);
		}
	}
}
