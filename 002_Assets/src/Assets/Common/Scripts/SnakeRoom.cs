/*
 * A Photon room that also keeps its own table of remote ClientPlayer objects keyed by actor ID.
 * CreateRemotePlayer and AddRemotePlayer put players in, DestroyRemotePlayer and
 * RemoveRemotePlayer take them out, and Destroy tears every entry down at once. Lookups check this
 * table first and then fall back to the room's own Players collection.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using Ralradex.Core;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Player = ExitGames.Client.Photon.LoadBalancing.Player;

class SnakeRoom : Room
{
    /// <summary>
    /// Maps actor ID to remote player. ClientPlayer.Destroy is called only for entries removed
    /// through DestroyRemotePlayer or Destroy.
    /// </summary>
    private Dictionary<int, ClientPlayer> remotePlayers = new Dictionary<int, ClientPlayer>();

    protected internal SnakeRoom(string roomName, RoomOptions options) : base(roomName, options)
    {
        
    }

    public ClientPlayer CreateRemotePlayer(string nickname, int actorID, Hashtable playerProperties)
    {
        var player = ClientPlayer.Create(nickname, actorID, false, playerProperties);
        if (remotePlayers.ContainsKey(actorID))
        {
        }
        remotePlayers.Add(player.ID, player);
        return player;
    }

    public void DestroyRemotePlayer(ClientPlayer player)
    {
        if (!remotePlayers.ContainsKey(player.ID))
            return;
        remotePlayers.Remove(player.ID);
        ClientPlayer.Destroy(player);
    }

    public void AddRemotePlayer(ClientPlayer player)
    {
        // Throws if a player with the same ID is already stored. Unlike CreateRemotePlayer, the
        // caller builds the player object.
        remotePlayers.Add(player.ID, player);
    }

    public void RemoveRemotePlayer(ClientPlayer player)
    {
        // Only unregisters the player and leaves the ClientPlayer alive, unlike
        // DestroyRemotePlayer.
        remotePlayers.Remove(player.ID);
    }

    public void Destroy()
    {
        foreach (var player in remotePlayers)
        {
            player.Value.HandleLeaveEvent();
            ClientPlayer.Destroy(player.Value);
        }
        remotePlayers.Clear();
    }

    public ClientPlayer GetPlayerByID(int actorID)
    {
        ClientPlayer player;
        remotePlayers.TryGetValue(actorID, out player);
        // The ID is not a remote player here, so the room's Players are checked next. The cast
        // yields null when the ID is absent there too.
        if (player == null)
        {
            Player photonPlayer;
            Players.TryGetValue(actorID, out photonPlayer);
            return (ClientPlayer) photonPlayer;
        }
        return player;
    }
}
