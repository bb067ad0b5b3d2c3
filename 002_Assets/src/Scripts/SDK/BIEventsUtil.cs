using UnityEngine;

/// <summary>
/// Skin IDs for BI events: the skin's ID in the skin-names data (the ID sent to the game server).
/// </summary>
public static class BIEventsUtil
{
	public static int SkinPrefabNameToID (string prefabName, SnakeParts part)
	{
		return SkinIndexToID (SnakeAssets.FindIndexOfSnakePart ((int)part, prefabName), part);
	}

	public static int SkinIndexToID (int skinIndex, SnakeParts part)
	{
		GameObject[] models = SnakeAssets.GetModels ((int)part);
		if (skinIndex < 0 || skinIndex >= models.Length) {
			return -1;
		}
		return SnakeAssets.FindIdOfSkinName (models [skinIndex].name);
	}
}
