// Stand-in for the DebugExtension plug-in (debug shapes drawn in the scene view): nothing is drawn; boxes and arrows are printed.
using UnityEngine;

public static class DebugExtension
{
	public static void DrawPoint(Vector3 position, Color color, float scale)
	{
	}

	public static void DebugLocalCube(Matrix4x4 space, Vector3 size, Color color, Vector3 center, float duration, bool depthTest)
	{
		Debug.Log("DebugExtension: box at " + center + " size " + size + " for " + duration + " s");
	}

	public static void DebugArrow(Vector3 position, Vector3 direction, Color color, float duration, bool depthTest)
	{
		Debug.Log("DebugExtension: arrow from " + position + " direction " + direction + " for " + duration + " s");
	}
}
