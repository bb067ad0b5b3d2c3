/*
 * Wraps one SnakeClient in a scene singleton and relays its network events to game code. Awake
 * keeps the first instance and builds the client. The static accessors read that instance, and
 * Update pumps the client at a fixed rate. Each client event goes through a private handler into a
 * static delegate field, which listeners assign. SetConfig chooses the server and rebuilds the
 * client, so call it before Connect; a rebuild drops any live connection.
 */
using System;
using UnityEngine;
using ExitGames.Client.Photon.LoadBalancing;
using Ralradex.Snake.Client;
using ExitGames.Client.Photon;
using Ralradex.Snake;

public class NetworkManager : MonoBehaviour
{
	private SnakeClient mClient;
	private float mNextUpdateTime;
	/// <summary>
	/// 1/15 s ≈ 0.0667 s, so Service runs at most 15 times a second however fast frames arrive.
	/// </summary>
	private const float SendInterval = 1.0f / 15.0f;
	private static NetworkManager mInstance;
	/// <summary>
	/// These are plain delegate fields, not events. They start as no-op lambdas so the handlers can
	/// invoke them without null checks. Using "=" replaces the listener and "+=" adds one.
	/// </summary>
	public static StartGameEvent OnStartGame = (mapWidth, mapHeight, syncAreaSize) => { };
	public static SpawnPlayerEvent OnSpawnPlayer = (actorID, nickname, playerColor, snakeSkinIds, streamReader) => { };
	public static SpawnFoodEvent OnSpawnFood = (foodID, type, position, syncNum) => { };
	public static SpawnCoinEvent OnSpawnGold = (goldID, position, syncNum) => { };
	public static Action OnDisconnected = () => { };
	public static Action<ClientPlayer> OnPlayerLeave = player => { };
	public static RequestPlayerSpawnEvent OnRequestingPlayerSpawn = writeStream => { };
	public static Action OnClientOutOfDate = () => { };	
	public static RankingUpdateEvent OnRoomRankingUpdate = (actorID, nickname, score) => { };
	/// <summary>
	/// Set only by HandleStartGame, and stays 0 until the first start-game message.
	/// </summary>
	private static float mSyncAreaSize;
    public static float SyncAreaSize
    {
        get { return mSyncAreaSize; }
    }
	private static float mSyncAreaHalfSize;
    public static float SyncAreaHalfSize
    {
        get { return mSyncAreaHalfSize; }
    }
        
	public static NetworkManager Instance
	{
		get
		{
			return mInstance;
		}
	}

	/// <summary>
	/// The static accessors dereference mInstance and its client, so they throw
	/// NullReferenceException if no NetworkManager has run Awake.
	/// </summary>
	public static bool IsDisconnected
	{
		get
        {
			return mInstance.mClient.State == ClientState.Disconnected;
        }
	}

    public static bool IsDisconnecting
    {
        get
        {
			return mInstance.mClient.State == ClientState.Disconnecting;
        }
    }

	public static bool IsConnected
	{
		get
        {
			return mInstance.mClient.IsConnectedAndReady;
        }
	}

	/// <summary>
	/// This counts as connecting when the transport is connected but the client is not yet ready
	/// for operations.
	/// </summary>
	public static bool IsConnecting
	{
		get
		{
			return mInstance.mClient.IsConnected && !mInstance.mClient.IsConnectedAndReady;
		}
	}

	public static SnakeClient Client
	{
		get 
		{
			return mInstance.mClient;
		}
	}

	private void Awake()
	{
		if (mInstance == null)
		{
			mInstance = this;
			RecreateClient();
		}
		else
		{
			// Only the duplicate component is removed, and its GameObject stays alive.
			Destroy(this);
		}
	}

	public void RecreateClient()
	{
		// The old client is disconnected and every handler is detached, so a discarded client can
		// no longer call into this manager.
		if (mClient != null)
		{
			if (mClient.IsConnected)
			{
				mClient.Disconnect();
			}
			
			mClient.OnStartGame -= HandleStartGame;
			mClient.OnRequestingPlayerSpawn -= HandleRequestingPlayerSpawn;
			mClient.OnSpawnPlayer -= HandleSpawnPlayer;
			mClient.OnDisconnected -= HandleDisconnect;
			mClient.OnPlayerLeave -= HandlePlayerLeave;
			mClient.OnSpawnFood -= HandleSpawnFood;
			mClient.OnSpawnCoin -= HandleSpawnGold;
			mClient.OnClientOutOfDate -= HandleClientOutOfDate;
            mClient.OnRoomRankingUpdate -= HandleRoomRankingUpdate;

			mClient = null;
		}

		// The protocol is derived from SnakeClient.ServerAddress at this moment, so set the
		// address before rebuilding.
		mClient = new SnakeClient(ConnectionProtocol);
		mClient.OnStartGame += HandleStartGame;
		mClient.OnRequestingPlayerSpawn += HandleRequestingPlayerSpawn;
		mClient.OnSpawnPlayer += HandleSpawnPlayer;
		mClient.OnDisconnected += HandleDisconnect;
		mClient.OnPlayerLeave += HandlePlayerLeave;
		mClient.OnSpawnFood += HandleSpawnFood;
		mClient.OnSpawnCoin += HandleSpawnGold;
		mClient.OnClientOutOfDate += HandleClientOutOfDate;
        mClient.OnRoomRankingUpdate += HandleRoomRankingUpdate;
	}

	public void SetConfig(string photon_addr)
	{
		if (!string.IsNullOrEmpty(photon_addr))
		{
			// Any non-empty address containing "cloud" targets the cloud. Any other address is
			// stored and used on the local network.
			if (photon_addr.Contains("cloud"))
            {
				SnakeClient.TargetServer = ServerLocation.Cloud;
			}
            else
            {
				SnakeClient.TargetServer = ServerLocation.LocalNetwork;
				SnakeClient.ServerAddress = photon_addr;
			}
			RecreateClient();
        }
        else if (SnakeClient.TargetServer != ServerLocation.LocalNetwork)
        {
			// A null or empty address falls back to the local network and keeps the previous
			// ServerAddress. The client is rebuilt only if the target actually changed.
			SnakeClient.TargetServer = ServerLocation.LocalNetwork;
			RecreateClient();
		}

        if(SnakeClient.TargetServer == ServerLocation.LocalNetwork)
            Debug.Log("Photon Addr: " + SnakeClient.ServerAddress);
    }
    private ConnectionProtocol ConnectionProtocol
    {
        get
        {
            // This is a substring test. An address ending in ":4530" selects TCP, and every other
            // address selects UDP.
            return SnakeClient.ServerAddress.Contains(":4530") ? ConnectionProtocol.Tcp : ConnectionProtocol.Udp;
        }
    }
	public static void Disconnect()
	{
		mInstance.mClient.Disconnect();
	}

	public static void Connect(string nickname)
	{
		// The nickname is set before the connect coroutine starts so the client has it when it
		// joins. The coroutine runs on this component.
		mInstance.mClient.playerNickname = nickname;
		mInstance.StartCoroutine(mInstance.mClient.ConnectToBestRegionServer());
	}

	public static void PlayerLeaveSyncArea(SnakePlayer player)
	{
		mInstance.mClient.OnPlayerLeaveSyncArea(player.clientPlayer);
	}

	public static void AddPlayerToRoom(SnakePlayer player)
	{
		mInstance.mClient.AddPlayerToRoom(player.clientPlayer);
	}

	public static ClientPlayer GetOrCreateRemotePlayer(int actorID, string nickname)
	{
		return mInstance.mClient.GetOrCreateRemotePlayer(actorID, nickname);
	}
	
	private void Update()
	{
        // mNextUpdateTime starts at 0, so the first frame services at once. After a call at 1.00
        // s, the next comes on the first frame at or after 1.0667 s. The schedule is measured from
        // that frame's time, not from the previous due time.
        if(Time.time >= mNextUpdateTime)
        {
		    mClient.Service();
            mNextUpdateTime = Time.time + SendInterval;
        }
	}

    public void SendCommandToServer()
    {
        mClient.SendCommandToServer();
    }

	private void OnApplicationQuit()
	{
		if (mClient.IsConnected)
		{
			mClient.Disconnect();
		}
	}

	private void HandleStartGame(int mapWidth, int mapHeight, float syncAreaSize)
	{
		// Both sizes are cached before listeners run, so OnStartGame handlers already see the new
		// values; for example, 40 gives a half size of 20.
		mSyncAreaSize = syncAreaSize;
		mSyncAreaHalfSize = syncAreaSize * 0.5f;
		OnStartGame(mapWidth, mapHeight, syncAreaSize);
	}

	private void HandleRequestingPlayerSpawn(NetStream writeStream)
	{
		OnRequestingPlayerSpawn(writeStream);
	}

	private void HandleSpawnPlayer(int actorID, string nickname, int playerColor, int[] snakeSkinIds, NetStream streamReader)
	{
        OnSpawnPlayer(actorID, nickname, playerColor, snakeSkinIds, streamReader);
	}

	private void HandleDisconnect()
	{
		OnDisconnected();
	}

	private void HandlePlayerLeave(ClientPlayer player)
	{
		OnPlayerLeave(player);
	}

	private void HandleSpawnFood(int foodID, FoodTypes type, Vector3 position, int syncNum)
	{
		OnSpawnFood(foodID, type, position, syncNum);
	}

	private void HandleSpawnGold(int goldID, Vector3 position, int syncNum)
	{
		OnSpawnGold(goldID, position, syncNum);
	}

	private void HandleClientOutOfDate()
	{
		OnClientOutOfDate();
	}
    	
	private void HandleRoomRankingUpdate(int actorID, string nickname, int score)
	{
		OnRoomRankingUpdate(actorID, nickname, score);
	}
}
