// Stand-in for Photon's client library types (ExitGames.Client.Photon, Photon3Unity3D.dll and PhotonPing); the peer is an in-process link to GameServerStandIn.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    // Photon's Hashtable: a dictionary whose indexer answers null for a missing key
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object value; TryGetValue(key, out value); return value; }
            set { base[key] = value; }
        }
    }

    public class EventData
    {
        public byte Code;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        public object this[byte key]
        {
            get { object value; Parameters.TryGetValue(key, out value); return value; }
        }
    }

    public class OperationResponse
    {
        public byte OperationCode;
        public short ReturnCode;
        public string DebugMessage;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        public object this[byte key]
        {
            get { object value; Parameters.TryGetValue(key, out value); return value; }
        }
    }

    public enum ConnectionProtocol : byte
    {
        Udp = 0,
        Tcp = 1
    }

    public enum DebugLevel : byte
    {
        ERROR = 1,
        INFO = 3
    }

    public enum StatusCode
    {
        Connect = 1024,
        Disconnect = 1025,
        ExceptionOnConnect = 1023,
        TimeoutDisconnect = 1040
    }

    public abstract class PhotonPing : IDisposable
    {
        public bool Successful;
        protected bool GotResult;

        public abstract bool StartPing(string ip);
        public abstract bool Done();

        public virtual void Dispose()
        {
        }
    }

    // Pings a game server's IP: only the game-server stand-in's host answers
    public class PingMono : PhotonPing
    {
        public override bool StartPing(string ip)
        {
            Successful = ExitGames.Client.Photon.LoadBalancing.GameServerStandIn.AnswersPing(ip);
            GotResult = true;
            return true;
        }

        public override bool Done()
        {
            return GotResult;
        }
    }
}
