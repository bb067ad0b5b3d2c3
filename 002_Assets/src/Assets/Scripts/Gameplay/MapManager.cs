using UnityEngine;

public class MapManager : MonoBehaviour
{
	public static MapManager instance;

	// Size of the current room's map in tiles, sent by the game server when the round starts
	public static int MapWidth;
	public static int MapHeight;

	public GameObject FoodPrefab;
	public GameObject GoldFoodPrefab;
	public bool FallIntoWaterAnimation;

	// Map decoration of the equipped head skin, set before each round
	public MapObjects customMapObjects;

	void Awake()
	{
		instance = this;
		NetworkManager.OnStartGame += OnStartGame;
	}

	void OnDestroy()
	{
		NetworkManager.OnStartGame -= OnStartGame;
		if (instance == this)
		{
			instance = null;
		}
	}

	private void OnStartGame(int mapWidth, int mapHeight, float syncAreaSize)
	{
		MapWidth = mapWidth;
		MapHeight = mapHeight;
	}
}
