using UnityEngine;
using Ralradex.Core;

// A turn the snake has still to make: where, from which direction, into which direction.
public class CornerSegment
{
	public static SpawnPool<CornerSegment> SpawnPool = new SpawnPool<CornerSegment>();

	public Vector3 TurnAt;
	public Vector3 CurrentDirection;
	public Vector3 TurnDirection;

	public CornerSegment Copy()
	{
		CornerSegment corner = SpawnPool.Spawn();
		corner.TurnAt = TurnAt;
		corner.CurrentDirection = CurrentDirection;
		corner.TurnDirection = TurnDirection;
		return corner;
	}
}
