using Ralradex.Snake;
using UnityEngine;

namespace Ralradex.Snake.Client
{
	public delegate void StartGameEvent(int mapWidth, int mapHeight, float syncAreaSize);
	public delegate void RequestPlayerSpawnEvent(NetStream writeStream);
	public delegate void SpawnPlayerEvent(int actorID, string nickname, int playerColor, int[] snakeSkinIds, NetStream streamReader);
	public delegate void SpawnFoodEvent(int foodID, FoodTypes type, Vector3 position, int syncNum);
	public delegate void SpawnCoinEvent(int goldID, Vector3 position, int syncNum);
	public delegate void RankingUpdateEvent(int actorID, string nickname, int value);
}
