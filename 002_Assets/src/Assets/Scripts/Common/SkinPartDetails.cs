using UnityEngine;

public struct SkinPartDetails
{
	public int skinIndex;
	public SnakeParts skinPart;
	public GameObject prefab;
}
