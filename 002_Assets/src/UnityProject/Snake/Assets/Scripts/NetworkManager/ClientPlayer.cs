/*
 * Photon load-balancing Player subclass that carries per-player callback hooks and a per-tick
 * store of pending input events. Handle* methods forward incoming game events to whichever
 * delegate is assigned. NetSerialize and SendCommandToServer hand outgoing streams to their hooks.
 * The event store maps move tick to event type to payload. AddEventData records an event,
 * ExecEventData delivers one through OnExecEventData and deletes it, and the other helpers query
 * or prune the store. Cleanup clears the name, properties, hooks and store.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using Ralradex.Snake;
using UnityEngine;

public class ClientPlayer : ExitGames.Client.Photon.LoadBalancing.Player
{
    //SerializeFunction
    public Action<NetStream> OnNetSerialize;
    public Action<NetStream> OnSendCommand;

    public Action<int, byte, object[]> OnExecEventData;

    public Action OnLeave;
    public PlayerDiesEvent OnDie;
    public KillPlayerEvent OnKill;
    public SnakeEatsFoodEvent OnSnakeEatsFood;
    public SnakePickupCoinEvent OnPickupCoin;
    public ScorerChangeEvent OnScorerChange;
    public event Action<int> OnPlayerRankUpdate;
    public event Action OnSwitchActorID;

    /// <summary>
    /// Outer key is the move tick, inner key the event type byte; RemoveEventDataByType drops a
    /// tick once its inner dictionary becomes empty.
    /// </summary>
    Dictionary<int, Dictionary<byte, object[]>> _execEventData = new Dictionary<int, Dictionary<byte, object[]>>();
    public int MaxMoveTick; //MaxMoveTick is only updated in V2 Input Mode 

    /// <summary>
    /// Starts as an empty lambda so HandleNetSerializeEvent can call it without a null check.
    /// Cleanup sets it to null, after which HandleNetSerializeEvent must not be called.
    /// </summary>
    public Action<NetStream> OnNetDeserialize = (s) => { };

    public ClientPlayer (string nickName, int actorID, bool isLocal)
        : base(nickName, actorID, isLocal)
    {
    }

    protected internal ClientPlayer (string nickName, int actorID, bool isLocal, Hashtable playerProperties)
        : base(nickName, actorID, isLocal, playerProperties)
    {
    }

    /// <summary>
    /// Parameterless form: empty nickname, actor 0, not local.
    /// </summary>
    public ClientPlayer ()
        : base(string.Empty, 0, false)
    {
    }
   
    //V2 Input Mode Related Functions
    public void RemoveEventDataByType (int moveTick, byte eventType)
    {
        // A missing tick or event type makes this a no-op.
        if (!_execEventData.ContainsKey(moveTick))
        {
            return;
        }

        Dictionary<byte, object[]> events;
        if (!_execEventData.TryGetValue(moveTick, out events))
        {
            return;
        }

        if (!events.ContainsKey(eventType))
        {
            return;
        }

        events.Remove(eventType);
        if(events.Count == 0)
        {
            _execEventData.Remove(moveTick);
        }
    }

    public void RemoveEventDataByTick (int moveTick)
    {
        if (!_execEventData.ContainsKey(moveTick))
        {
            return;
        }

        Dictionary<byte, object[]> events;
        if (_execEventData.TryGetValue(moveTick, out events))
        {
            events.Clear();
        }

        _execEventData.Remove(moveTick);
    }

    public void RemoveAllEventData ()
    {
        // Resetting to 0 lets the next AddEventData with any positive tick become the new maximum.
        MaxMoveTick = 0;
        foreach (Dictionary<byte, object[]> events in _execEventData.Values)
        {
            events.Clear();
        }
        _execEventData.Clear();
    }

    /// <summary>
    /// Returns null when the tick or type is absent; otherwise the stored array, which may itself
    /// be null.
    /// </summary>
    public object[] GetEventData (int moveTick, byte eventType)
    {
        if (!_execEventData.ContainsKey (moveTick))
        {
            return null;
        }

        Dictionary<byte, object[]> events;
        if (!_execEventData.TryGetValue (moveTick, out events))
        {
            return null;
        }

        if(!events.ContainsKey(eventType))
        {
            return null;
        }
        object[] result = null;

        if (!events.TryGetValue (eventType, out result))
        {
            return null;
        }

        return result;
    }

    public bool HasEventData (int moveTick, byte eventType)
    {
        if (!_execEventData.ContainsKey(moveTick))
        {
            return false;
        }

        Dictionary<byte, object[]> events;
        if (!_execEventData.TryGetValue(moveTick, out events))
        {
            return false;
        }

        if (!events.ContainsKey(eventType))
        {
            return false;
        }
        object[] result = null;

        if (!events.TryGetValue(eventType, out result))
        {
            return false;
        }

        // A stored but null or empty payload counts as no data, so ExecEventData skips it and
        // leaves it in place.
        return result != null && result.Length > 0;
    }

    /// <summary>
    /// Returns the first matching tick in dictionary enumeration order, which is not guaranteed to
    /// be the lowest; -1 when none is at or before moveTick.
    /// </summary>
    public int HasEventDataAtOrBeforeTick(int moveTick, byte eventType)
    {
        foreach(KeyValuePair<int, Dictionary<byte, object[]>> pair in _execEventData)
        {
            if (pair.Key <= moveTick && pair.Value.ContainsKey(eventType))
            {
                return pair.Key;
            }
        }
        return -1;
    }

    /// <summary>
    /// Searches across every stored tick.
    /// </summary>
    public bool HasEventData (byte eventType)
    {
        foreach (var pair in _execEventData)
        {
            if(pair.Value.ContainsKey(eventType))
            {
                return true;
            }
        }

        return false;
    }

    public void AddEventData (int moveTick, byte eventType, object buffer)
    {
        // For a local player with MaxMoveTick 10, adding tick 12 type 3 clears the store first,
        // leaving only {12: {3: buffer}} and MaxMoveTick 12. A remote player would keep tick 10's
        // events.
        if(MaxMoveTick < moveTick)
        {
            if(IsLocal)
            {
                //Will only remove event data on local
                //on remote, handle in exec to make sure remote is executing prob
                RemoveAllEventData();
            }
            MaxMoveTick = moveTick;
        }

        Dictionary<byte, object[]> events;
        if (!_execEventData.ContainsKey (moveTick))
        {
            events = new Dictionary<byte, object[]>();
            // buffer must be an object[] or null, or the cast throws InvalidCastException; a later
            // add for the same tick and type replaces the payload.
            events.Add(eventType, (object[])buffer);
            _execEventData.Add (moveTick, events);
        }
        else if (!_execEventData.TryGetValue(moveTick, out events))
        {
            events = new Dictionary<byte, object[]>();
            _execEventData[moveTick] = events;
        }
        else if (events.ContainsKey (eventType))
        {
            events[eventType] = (object[])buffer;
        }
        else
        {
            events.Add (eventType, (object[])buffer);
        }
    }
    
    public void ExecEventData (int moveTick, byte eventType)
    {
        // Each event is delivered with this player's actor ID and then removed, so it runs at most
        // once.
        if (!HasEventData(moveTick, eventType))
        {
            return;
        }

        object[] eventData = GetEventData(moveTick, eventType);

        if (OnExecEventData != null)
        {
            OnExecEventData(ID, eventType, eventData);
        }
        RemoveEventDataByType(moveTick, eventType);
    }
    //V2 Input Mode Related Functions END

    public static ClientPlayer Create (string nickName, int actorID, bool isLocal, Hashtable playerProperties)
    {
        return new ClientPlayer (nickName, actorID, isLocal, playerProperties);
    }

    public static void Destroy (ClientPlayer client)
    {
        client.Cleanup ();
    }

    public void Cleanup ()
    {
        NickName = string.Empty;
        CustomProperties.Clear ();

        OnNetDeserialize = null;
        OnNetSerialize = null;
        OnSendCommand = null;

        OnLeave = null;

        OnDie = null;
        OnSnakeEatsFood = null;
        OnKill = null;
        OnScorerChange = null;
        // Also reached again with the same fields; the resets are idempotent.
        OnSnakeEatsFood = null;
        OnPickupCoin = null;
        OnScorerChange = null;

        OnPlayerRankUpdate = null;
        OnSwitchActorID = null;

        // Also resets MaxMoveTick to 0.
        RemoveAllEventData ();
    }

    public void HandleNetSerializeEvent(NetStream stream)
    {
        OnNetDeserialize(stream);
    }

    public void NetSerialize (NetStream stream)
    {
        if (OnNetSerialize != null)
        {
            OnNetSerialize (stream);
        }
    }

    public void SendCommandToServer(NetStream stream)
    {
        if (OnSendCommand != null)
        {
            OnSendCommand(stream);
        }
    }

    public void HandleLeaveEvent()
    {
        if (OnLeave != null)
        {
            OnLeave();
        }
    }
    
    public void HandleDeathEvent (SnakeDeathCause cause, ClientPlayer killer, string killerFunplusID, int gold)
    {
        if (OnDie != null)
        {
            OnDie (cause, killer, killerFunplusID, gold);
        }
    }
    public void HandleEatFoodEvent (int foodID)
    {
        if (OnSnakeEatsFood != null)
        {
            OnSnakeEatsFood(this, foodID);
        }
    }

    public void HandlePickupCoinEvent(int coinID)
    {
        if(OnPickupCoin != null)
        {
            OnPickupCoin(this, coinID);
        }
    }

    public void HandleKillEvent (ClientPlayer killVictim, int newScore, int newLength)
    {
        if (OnKill != null)
        {
            OnKill (killVictim, newScore, newLength);
        }
    }
        
    public void HandleScorerChange (int score)
    {
        if (OnScorerChange != null)
        {
            OnScorerChange (this, score);
        }
    }

    public void HandlePlayerRankUpdate (int rank)
    {
        if (OnPlayerRankUpdate != null)
        {
            OnPlayerRankUpdate (rank);
        }
    }
    
    public void HandleSwitchId (int newId)
    {
        // Changes the actor ID through the base class before notifying listeners, so handlers see
        // the new ID.
        __ChangeID (newId);
        
        if (OnSwitchActorID != null)
        {
            OnSwitchActorID ();
        }
    }
}
