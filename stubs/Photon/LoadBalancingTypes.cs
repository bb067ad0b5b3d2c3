// Stand-in for Photon LoadBalancing API types (ExitGames.Client.Photon.LoadBalancing: Player, Room, codes, options) as the snake client uses them.
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum ClientState
    {
        PeerCreated,
        ConnectingToNameServer,
        ConnectedToNameServer,
        Authenticating,
        ConnectingToMasterserver,
        ConnectedToMasterserver,
        JoiningLobby,
        JoinedLobby,
        Joining,
        Joined,
        Disconnecting,
        Disconnected
    }

    public class ParameterCode
    {
        public const byte Address = 230;
        public const byte GameList = 222;
        public const byte Region = 210;
        public const byte MasterClientId = 203;
        public const byte RoomName = 255;
        public const byte ActorNr = 254;
        public const byte TargetActorNr = 253;
        public const byte Properties = 251;
        public const byte PlayerProperties = 249;
        public const byte GameProperties = 248;
        public const byte CustomEventContent = 245;
        public const byte Code = 244;
    }

    public class OperationCode
    {
        public const byte Authenticate = 230;
        public const byte JoinLobby = 229;
        public const byte JoinGame = 226;
        public const byte CreateGame = 227;
        public const byte GetRegions = 220;
    }

    public class AuthenticationValues
    {
    }

    public class RoomOptions
    {
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }

    public class RaiseEventOptions
    {
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();
    }

    public class LoadBalancingPeer
    {
        // Milliseconds from the client's last request until the next message from the server was dispatched
        public int RoundTripTime { get; internal set; }
    }

    public class Player
    {
        internal const byte NickNameKey = 255;

        public int ID { get; internal set; }
        public bool IsLocal { get; private set; }
        public string NickName { get; set; }
        public Hashtable CustomProperties { get; private set; }
        internal Room RoomReference;

        public bool IsMasterClient
        {
            get { return RoomReference != null && RoomReference.MasterClientId == ID; }
        }

        protected internal Player(string nickName, int actorID, bool isLocal) : this(nickName, actorID, isLocal, null)
        {
        }

        protected internal Player(string nickName, int actorID, bool isLocal, Hashtable actorProperties)
        {
            NickName = nickName;
            ID = actorID;
            IsLocal = isLocal;
            CustomProperties = new Hashtable();
            CacheProperties(actorProperties);
        }

        internal void CacheProperties(Hashtable properties)
        {
            if (properties == null)
            {
                return;
            }
            foreach (KeyValuePair<object, object> entry in properties)
            {
                if (entry.Key is string)
                {
                    if (entry.Value == null) CustomProperties.Remove(entry.Key); else CustomProperties[entry.Key] = entry.Value;
                }
                else if (entry.Key is byte && (byte)entry.Key == NickNameKey)
                {
                    NickName = (string)entry.Value;
                }
            }
        }

        public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, object webFlags = null)
        {
            CacheProperties(propertiesToSet);
        }

        protected internal void __ChangeID(int newID)
        {
            ID = newID;
        }
    }

    public class RoomInfo
    {
        internal const byte MaxPlayersKey = 255, PlayerCountKey = 252, RemovedKey = 251;

        public string Name { get; private set; }
        public int PlayerCount { get; private set; }
        public byte MaxPlayers { get; private set; }
        public Hashtable CustomProperties { get; private set; }

        protected internal RoomInfo(string roomName, Hashtable properties)
        {
            Name = roomName;
            CustomProperties = new Hashtable();
            CacheProperties(properties);
        }

        internal void CacheProperties(Hashtable properties)
        {
            if (properties == null)
            {
                return;
            }
            foreach (KeyValuePair<object, object> entry in properties)
            {
                if (entry.Key is string)
                {
                    if (entry.Value == null) CustomProperties.Remove(entry.Key); else CustomProperties[entry.Key] = entry.Value;
                }
                else if (entry.Key is byte && (byte)entry.Key == MaxPlayersKey)
                {
                    MaxPlayers = (byte)entry.Value;
                }
                else if (entry.Key is byte && (byte)entry.Key == PlayerCountKey)
                {
                    PlayerCount = (byte)entry.Value;
                }
            }
        }
    }

    public class Room : RoomInfo
    {
        public Dictionary<int, Player> Players { get; private set; }
        internal int MasterClientId;

        protected internal Room(string roomName, RoomOptions options) : base(roomName, null)
        {
            Players = new Dictionary<int, Player>();
        }
    }
}
