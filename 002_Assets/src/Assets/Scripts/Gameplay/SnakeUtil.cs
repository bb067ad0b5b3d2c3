using System;
using UnityEngine;

public static class SnakeUtil
{
	public static readonly DateTime January_1st_1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	// Tiles are SnakePlayer.TILE_SIZE wide; column/row 0 starts at world x/z 0, positions are tile centres.
	public static float WorldCoordinateToTileCenter(float coordinate)
	{
		return Mathf.Floor(coordinate / SnakePlayer.TILE_SIZE) * SnakePlayer.TILE_SIZE + SnakePlayer.TILE_HSIZE;
	}

	public static float WorldXToTileCenterX(float x)
	{
		return WorldCoordinateToTileCenter(x);
	}

	public static float WorldZToTileCenterZ(float z)
	{
		return WorldCoordinateToTileCenter(z);
	}

	public static void WorldPositionToTileCenter(ref Vector3 result, Vector3 position)
	{
		result.Set(WorldCoordinateToTileCenter(position.x), position.y, WorldCoordinateToTileCenter(position.z));
	}

	public static void TileCoordinateToWorldPosition(ref Vector3 result, int column, int row)
	{
		result.Set(column * SnakePlayer.TILE_SIZE + SnakePlayer.TILE_HSIZE, 0f, row * SnakePlayer.TILE_SIZE + SnakePlayer.TILE_HSIZE);
	}

	public static int WorldPositionToTileHashKey(Vector3 position, int mapWidth, int mapHeight)
	{
		int column = Mathf.FloorToInt(position.x / SnakePlayer.TILE_SIZE);
		int row = Mathf.FloorToInt(position.z / SnakePlayer.TILE_SIZE);
		return row * mapWidth + column;
	}

	public static Vector2 GetXZ(Vector3 v)
	{
		return new Vector2(v.x, v.z);
	}

	public static Vector3 ToXZ(Vector2 v)
	{
		return new Vector3(v.x, 0f, v.y);
	}

	// Direction turned 90 degrees clockwise / counter-clockwise seen from above (+z is up, +x is right)
	public static Vector3 Vector2DRight(Vector3 direction)
	{
		return new Vector3(direction.z, 0f, -direction.x);
	}

	public static Vector3 Vector2DLeft(Vector3 direction)
	{
		return new Vector3(-direction.z, 0f, direction.x);
	}

	// Snaps a direction to the nearest of the four axis directions
	public static void ValidateDirectionVector(ref Vector3 direction)
	{
		if (Mathf.Abs(direction.x) >= Mathf.Abs(direction.z))
		{
			direction.Set(direction.x > 0 ? 1f : (direction.x < 0 ? -1f : 0f), 0f, 0f);
		}
		else
		{
			direction.Set(0f, 0f, direction.z > 0 ? 1f : -1f);
		}
	}

	public static void GetBounds(Vector3[] corners, out Bounds bounds)
	{
		Vector3 min = corners[0];
		Vector3 max = corners[0];
		for (int i = 1; i < corners.Length; i++)
		{
			min.Set(Mathf.Min(min.x, corners[i].x), Mathf.Min(min.y, corners[i].y), Mathf.Min(min.z, corners[i].z));
			max.Set(Mathf.Max(max.x, corners[i].x), Mathf.Max(max.y, corners[i].y), Mathf.Max(max.z, corners[i].z));
		}
		bounds = new Bounds((min + max) * 0.5f, max - min);
	}

	public static void SetLayerRecursive(Transform transform, int layer)
	{
		transform.gameObject.layer = layer;
		foreach (Transform child in transform)
		{
			SetLayerRecursive(child, layer);
		}
	}

	public static StringKeys GetPartNameStringKey(SnakeParts part)
	{
		switch (part)
		{
			case SnakeParts.Head:
				return StringKeys.HEAD_NAME;
			case SnakeParts.Body:
				return StringKeys.BODY_NAME;
			default:
				return StringKeys.TAIL_NAME;
		}
	}

	// Gives every material drawn with the player colour shader the player's colour material
	public static void AssignPlayerColor(GameObject target, Material playerColorMaterial, bool includeInactive)
	{
		foreach (Renderer renderer in target.GetComponentsInChildren<Renderer>(includeInactive))
		{
			Material[] materials = renderer.sharedMaterials;
			bool changed = false;
			for (int i = 0; i < materials.Length; i++)
			{
				if (materials[i] != null && materials[i].shader == playerColorMaterial.shader)
				{
					materials[i] = playerColorMaterial;
					changed = true;
				}
			}
			if (changed)
			{
				renderer.sharedMaterials = materials;
			}
		}
	}
}
