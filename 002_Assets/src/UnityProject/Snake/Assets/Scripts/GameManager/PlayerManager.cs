/*
 * Static registry of the snake players in play, with an object pool for reuse and a six-slot cache
 * for players set aside temporarily. CreatePlayer takes a pooled object or instantiates the prefab
 * and adds it to the active list. CachePlayer hides a player and moves it into the cache, and
 * GetCachedPlayer moves it back. DestroyPlayer deactivates a player and returns it to the pool.
 * The first instance's Awake wires the cache so the oldest entry is evicted only after
 * MaxPlayerCacheTime seconds without sync, and an evicted player is destroyed.
 */
using System;
using System.Collections.Generic;
using Ralradex.Core;
using Ralradex.Snake;
using UnityEngine;

public class PlayerManager : MonoBehaviour
{
    /// <summary>
    /// Seconds since a cached player's last sync after which the cache may evict it.
    /// </summary>
    public const float MaxPlayerCacheTime = 5f;

    public static Action<SnakePlayer> OnPlayerCached;

    static PlayerManager instance;
    
    /// <summary>
    /// Keyed by owner ID, capacity 6.
    /// </summary>
    static FixedCache<int, SnakePlayer> playerCache = new FixedCache<int, SnakePlayer>(6);
    static ObjectPool<SnakePlayer> playerPool = new ObjectPool<SnakePlayer>();
    static List<SnakePlayer> players = new List<SnakePlayer> ();
    public static List<SnakePlayer> Players { get { return players; } }
    static SnakePlayer _localPlayer;

    public static int numPlayers { get { return players.Count; } }
    public static int numCachedPlayers { get { return playerCache.Count; } }

    public static SnakePlayer GetPlayer (int index)
    {
        return players [index];
    }

    public static SnakePlayer localPlayer { get { return _localPlayer; } }

    public static SnakePlayer GetPlayerByActorID (int actorID)
    {
        foreach (SnakePlayer snakePlayer in players)
        {
            if (snakePlayer.ownerID == actorID)
            {
                return snakePlayer;
            }
        }
        return null;
    }
    
    public static SnakePlayer CreatePlayer (GameObject playerPrefab,
        ClientPlayer clientPlayer,
        int playerColor,
        int[] snakeSkinIds,
        NetStream streamReader)
    {
        // When the pool yields null a new object is instantiated; a pooled one is detached from
        // the manager's transform and reactivated.
        SnakePlayer snakeNew = playerPool.GetNew();
        if (snakeNew == null)
        {
            GameObject playerObj = Instantiate(playerPrefab);
            snakeNew = playerObj.GetComponent<SnakePlayer>();
        }
        else
        {
            snakeNew.transform.SetParent(null, false);
            snakeNew.gameObject.SetActive(true);
        }

        snakeNew.Initialize (clientPlayer, playerColor, snakeSkinIds, streamReader);
        players.Add (snakeNew);
        if (snakeNew.isLocal)
        {
            _localPlayer = snakeNew;
        }

        return snakeNew;
    }

    public static void DestroyPlayer (SnakePlayer player)
    {
        // For a cached player this only removes the cache entry. That fires OnItemRemoved, which
        // calls DestroyPlayer again; the entry is now gone, so the second call takes the full path
        // below.
        if(playerCache.Contains(player.ownerID))
        {
            playerCache.Remove(player.ownerID);
            return;
        }

        player.gameObject.SetActive(false);

        if (!player.isLocal)
        {
            NetworkManager.PlayerLeaveSyncArea(player);
        }

        players.Remove(player);

        ReleaseToPool(player);
        
        if (_localPlayer == player)
        {
            _localPlayer = null;
        }
    }

    public static void Clear ()
    {
        // Clearing the cache first destroys every cached player through the removal callback, then
        // the active ones are destroyed.
        playerCache.Clear ();

        // Iterates backwards because DestroyPlayer removes entries from players.
        for (int i = players.Count - 1; i >= 0; --i)
        {
            DestroyPlayer (players[i]);
        }

        _localPlayer = null;
    }

    public static void CachePlayer (SnakePlayer player)
    {
        player.gameObject.SetActive (false);
        // Adding may evict the oldest cached player, which is then destroyed through
        // OnPlayerRemovedFromCache.
        playerCache.AddItem (player.ownerID, player);
        players.Remove (player);
    
        if (OnPlayerCached != null)
        {
            OnPlayerCached (player);
        }        
    }

    public static SnakePlayer GetCachedPlayer (int ownerID)
    {
        // GetItem removes the entry without the removal callback, so the player is restored rather
        // than destroyed; null when the owner is not cached.
        SnakePlayer player = playerCache.GetItem (ownerID);
        if (player != null)
        {
            player.gameObject.SetActive (true);

            players.Add (player);
        }
        return player;
    }

    void Awake ()
    {
        // Only the first instance wires the cache callbacks and becomes the pool parent used by
        // ReleaseToPool.
        if (instance == null)
        {
            instance = this;
            playerCache.OnItemRemoved = OnPlayerRemovedFromCache;
            playerCache.OnAllowRemoval = OnAllowPlayerRemoval;

        }
    }

    static void ReleaseToPool (SnakePlayer player)
    {
        player.ResetForPool ();
        playerPool.Release(player);
        // Pooled players are parked under the manager's transform.
        player.transform.SetParent (instance.gameObject.transform, false);
    }

    static void OnPlayerRemovedFromCache (SnakePlayer player)
    {
        DestroyPlayer (player);
    }

    static bool OnAllowPlayerRemoval(SnakePlayer player)
    {
        // With lastSyncTime 10 and Time.time 16, 6 > 5 allows eviction; at Time.time 14 the player
        // stays cached.
        return Time.time - player.lastSyncTime > MaxPlayerCacheTime;
    }
}
