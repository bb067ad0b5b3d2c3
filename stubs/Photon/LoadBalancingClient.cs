// Stand-in for Photon's LoadBalancingClient (ExitGames.Client.Photon.LoadBalancing): its peer is an in-process link to GameServerStandIn, and what the server sends waits in a queue until Service().
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class LoadBalancingClient
    {
        private const byte RaiseEventCode = 253;
        private const byte EvGameList = 230, EvGameListUpdate = 229, EvJoin = 255, EvLeave = 254, EvPropertiesChanged = 253;

        public LoadBalancingPeer loadBalancingPeer = new LoadBalancingPeer();
        public string MasterServerAddress { get; protected set; }
        public string AppId { get; set; }
        public string AppVersion { get; set; }
        public bool AutoJoinLobby { get; set; }
        public event Action<ClientState> OnStateChangeAction;
        public string[] AvailableRegions { get; private set; }
        public string[] AvailableRegionsServers { get; private set; }
        public Dictionary<string, RoomInfo> RoomInfoList = new Dictionary<string, RoomInfo>();
        public Player LocalPlayer { get; private set; }
        public Room CurrentRoom { get; private set; }

        private ClientState state = ClientState.PeerCreated;
        private GameServerStandIn.Link link;
        private readonly Queue<object> incoming = new Queue<object>();
        private int connection;     // counts connects/disconnects: what was queued for an older connection is dropped
        private readonly Stopwatch requestClock = new Stopwatch();

        public LoadBalancingClient(ConnectionProtocol protocol)
        {
            LocalPlayer = CreatePlayer(string.Empty, -1, true, null);
        }

        public ClientState State
        {
            get { return state; }
            private set
            {
                state = value;
                if (OnStateChangeAction != null)
                {
                    OnStateChangeAction(value);
                }
            }
        }

        public bool IsConnected
        {
            get { return state != ClientState.PeerCreated && state != ClientState.Disconnected; }
        }

        public bool IsConnectedAndReady
        {
            get
            {
                switch (state)
                {
                    case ClientState.PeerCreated:
                    case ClientState.Disconnected:
                    case ClientState.Disconnecting:
                    case ClientState.Authenticating:
                    case ClientState.ConnectingToNameServer:
                    case ClientState.ConnectingToMasterserver:
                    case ClientState.Joining:
                        return false;
                }
                return true;
            }
        }

        public bool Connect(string masterServerAddress, string appId, string appVersion, string nickName, AuthenticationValues authValues)
        {
            if (masterServerAddress != null) MasterServerAddress = masterServerAddress;
            if (appId != null) AppId = appId;
            AppVersion = appVersion;
            LocalPlayer.NickName = nickName;
            return Open(MasterServerAddress, ClientState.ConnectingToMasterserver);
        }

        public bool ConnectToNameServer()
        {
            AvailableRegions = null;
            AvailableRegionsServers = null;
            return Open(GameServerStandIn.NameServerAddress, ClientState.ConnectingToNameServer);
        }

        public bool OpGetRegions()
        {
            return Send(OperationCode.GetRegions, new Dictionary<byte, object>());
        }

        // The name server gives the region's master server address; the client then connects there
        public bool ConnectToRegionMaster(string region)
        {
            MasterServerAddress = GameServerStandIn.RegionMasterAddress(region);
            return Open(MasterServerAddress, ClientState.ConnectingToMasterserver);
        }

        public void Disconnect()
        {
            if (state == ClientState.PeerCreated || state == ClientState.Disconnected || state == ClientState.Disconnecting)
            {
                return;
            }
            Close();
            State = ClientState.Disconnecting;
            incoming.Enqueue(StatusCode.Disconnect);
        }

        public bool OpJoinRoom(string roomName, string[] expectedUsers = null)
        {
            return Join(OperationCode.JoinGame, roomName);
        }

        public bool OpCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
        {
            return Join(OperationCode.CreateGame, roomName);
        }

        public bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
        {
            if (CurrentRoom == null)
            {
                return false;
            }
            return Send(RaiseEventCode, new Dictionary<byte, object> { { ParameterCode.Code, eventCode }, { ParameterCode.CustomEventContent, customEventContent } });
        }

        // Dispatches what arrived before this call: status changes, operation responses and events
        public void Service()
        {
            int current = connection;
            for (int pending = incoming.Count; pending > 0 && incoming.Count > 0 && current == connection; pending--)
            {
                object message = incoming.Dequeue();
                if (requestClock.IsRunning)
                {
                    loadBalancingPeer.RoundTripTime = (int)requestClock.ElapsedMilliseconds;
                    requestClock.Reset();
                }
                if (message is StatusCode)
                {
                    OnStatusChanged((StatusCode)message);
                }
                else if (message is OperationResponse)
                {
                    OnOperationResponse((OperationResponse)message);
                }
                else
                {
                    OnEvent((EventData)message);
                }
            }
        }

        public virtual void OnStatusChanged(StatusCode statusCode)
        {
            if (statusCode == StatusCode.Connect)
            {
                if (state == ClientState.ConnectingToNameServer)
                {
                    State = ClientState.ConnectedToNameServer;
                }
                else
                {
                    State = ClientState.Authenticating;
                    Send(OperationCode.Authenticate, new Dictionary<byte, object>());
                }
                return;
            }
            DebugReturn(statusCode == StatusCode.Disconnect ? DebugLevel.INFO : DebugLevel.ERROR, statusCode.ToString());
            Close();
            State = ClientState.Disconnected;
        }

        public virtual void OnOperationResponse(OperationResponse operationResponse)
        {
            switch (operationResponse.OperationCode)
            {
                case OperationCode.Authenticate:
                    if (operationResponse.ReturnCode != 0)
                    {
                        Disconnect();
                        break;
                    }
                    State = ClientState.ConnectedToMasterserver;
                    if (AutoJoinLobby)
                    {
                        State = ClientState.JoiningLobby;
                        Send(OperationCode.JoinLobby, new Dictionary<byte, object>());
                    }
                    break;
                case OperationCode.JoinLobby:
                    State = ClientState.JoinedLobby;
                    break;
                case OperationCode.GetRegions:
                    if (operationResponse.ReturnCode == 0)
                    {
                        AvailableRegionsServers = (string[])operationResponse[ParameterCode.Address];
                        AvailableRegions = (string[])operationResponse[ParameterCode.Region];
                    }
                    break;
                case OperationCode.JoinGame:
                case OperationCode.CreateGame:
                    if (operationResponse.ReturnCode != 0)
                    {
                        DebugReturn(DebugLevel.ERROR, operationResponse.DebugMessage);
                        State = AutoJoinLobby ? ClientState.JoinedLobby : ClientState.ConnectedToMasterserver;
                        break;
                    }
                    CurrentRoom = CreateRoom((string)operationResponse[ParameterCode.RoomName], new RoomOptions());
                    CurrentRoom.CacheProperties((Hashtable)operationResponse[ParameterCode.GameProperties]);
                    CurrentRoom.MasterClientId = (int)operationResponse[ParameterCode.MasterClientId];
                    LocalPlayer.ID = (int)operationResponse[ParameterCode.ActorNr];
                    LocalPlayer.RoomReference = CurrentRoom;
                    CurrentRoom.Players[LocalPlayer.ID] = LocalPlayer;
                    foreach (KeyValuePair<object, object> entry in (Hashtable)operationResponse[ParameterCode.PlayerProperties])
                    {
                        if ((int)entry.Key != LocalPlayer.ID)
                        {
                            AddPlayer((int)entry.Key, (Hashtable)entry.Value);
                        }
                    }
                    State = ClientState.Joined;
                    break;
            }
        }

        public virtual void OnEvent(EventData photonEvent)
        {
            switch (photonEvent.Code)
            {
                case EvGameList:
                case EvGameListUpdate:
                    if (photonEvent.Code == EvGameList)
                    {
                        RoomInfoList.Clear();
                    }
                    foreach (KeyValuePair<object, object> entry in (Hashtable)photonEvent[ParameterCode.GameList])
                    {
                        string name = (string)entry.Key;
                        Hashtable properties = (Hashtable)entry.Value;
                        if (properties[RoomInfo.RemovedKey] != null)
                            RoomInfoList.Remove(name);
                        else if (RoomInfoList.ContainsKey(name))
                            RoomInfoList[name].CacheProperties(properties);
                        else
                            RoomInfoList[name] = new RoomInfo(name, properties);
                    }
                    break;
                case EvJoin:
                    int joined = (int)photonEvent[ParameterCode.ActorNr];
                    if (CurrentRoom != null && !CurrentRoom.Players.ContainsKey(joined))
                    {
                        AddPlayer(joined, (Hashtable)photonEvent[ParameterCode.PlayerProperties]);
                    }
                    break;
                case EvLeave:
                    if (CurrentRoom != null)
                    {
                        CurrentRoom.Players.Remove((int)photonEvent[ParameterCode.ActorNr]);
                        object master = photonEvent[ParameterCode.MasterClientId];
                        if (master != null) CurrentRoom.MasterClientId = (int)master;
                    }
                    break;
                case EvPropertiesChanged:
                    if (CurrentRoom != null)
                    {
                        int target = (int)photonEvent[ParameterCode.TargetActorNr];
                        Hashtable properties = (Hashtable)photonEvent[ParameterCode.Properties];
                        Player player;
                        if (target == 0)
                            CurrentRoom.CacheProperties(properties);
                        else if (CurrentRoom.Players.TryGetValue(target, out player))
                            player.CacheProperties(properties);
                    }
                    break;
            }
        }

        public virtual void DebugReturn(DebugLevel level, string message)
        {
            Console.WriteLine("Photon " + level + ": " + message);
        }

        protected internal virtual Player CreatePlayer(string actorName, int actorNumber, bool isLocal, Hashtable actorProperties)
        {
            return new Player(actorName, actorNumber, isLocal, actorProperties);
        }

        protected internal virtual Room CreateRoom(string roomName, RoomOptions opt)
        {
            return new Room(roomName, opt);
        }

        // Called by the server stand-in: the message waits for the next Service()
        internal void Receive(object message)
        {
            incoming.Enqueue(message);
        }

        private bool Open(string address, ClientState connecting)
        {
            Close();
            link = GameServerStandIn.Open(this, address);
            State = connecting;
            incoming.Enqueue(link != null ? StatusCode.Connect : StatusCode.ExceptionOnConnect);
            return true;
        }

        private void Close()
        {
            connection++;
            incoming.Clear();
            if (link != null)
            {
                GameServerStandIn.Close(link);
                link = null;
            }
            if (CurrentRoom != null)
            {
                CurrentRoom = null;
                LocalPlayer.ID = -1;
                LocalPlayer.RoomReference = null;
            }
        }

        private bool Join(byte operationCode, string roomName)
        {
            Hashtable properties = new Hashtable();
            foreach (KeyValuePair<object, object> entry in LocalPlayer.CustomProperties)
            {
                properties[entry.Key] = entry.Value;
            }
            properties[Player.NickNameKey] = LocalPlayer.NickName;
            State = ClientState.Joining;
            return Send(operationCode, new Dictionary<byte, object> { { ParameterCode.RoomName, roomName }, { ParameterCode.PlayerProperties, properties } });
        }

        private bool Send(byte operationCode, Dictionary<byte, object> parameters)
        {
            if (link == null)
            {
                return false;
            }
            if (!requestClock.IsRunning)
            {
                requestClock.Start();
            }
            GameServerStandIn.OnOperationRequest(link, operationCode, parameters);
            return true;
        }

        private void AddPlayer(int actorNr, Hashtable properties)
        {
            Player player = CreatePlayer(properties != null ? (string)properties[Player.NickNameKey] : string.Empty, actorNr, false, properties);
            player.RoomReference = CurrentRoom;
            CurrentRoom.Players[actorNr] = player;
        }
    }
}
