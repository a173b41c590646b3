// Stand-in for the value types and enums of Unity's legacy networking (UnityEngine): NetworkViewID, NetworkPlayer, NetworkMessageInfo, RPCMode, ...
using System;

namespace UnityEngine
{
    public enum RPCMode
    {
        Server = 0,
        Others = 1,
        All = 2,
        OthersBuffered = 5,
        AllBuffered = 6,
    }

    public enum NetworkPeerType
    {
        Disconnected = 0,
        Server = 1,
        Client = 2,
        Connecting = 3,
    }

    public enum NetworkConnectionError
    {
        InternalDirectConnectFailed = -5,
        EmptyConnectTarget = -4,
        IncorrectParameters = -3,
        CreateSocketOrThreadFailure = -2,
        AlreadyConnectedToAnotherServer = -1,
        NoError = 0,
        ConnectionFailed = 15,
        AlreadyConnectedToServer = 16,
        TooManyConnectedPlayers = 18,
        RSAPublicKeyMismatch = 21,
        ConnectionBanned = 22,
        InvalidPassword = 23,
        NATTargetNotConnected = 69,
        NATTargetConnectionLost = 71,
        NATPunchthroughFailed = 73,
    }

    public enum NetworkDisconnection
    {
        LostConnection = 20,
        Disconnected = 19,
    }

    public enum NetworkStateSynchronization
    {
        Off = 0,
        ReliableDeltaCompressed = 1,
        Unreliable = 2,
    }

    /// <summary>A network view's ID: unassigned, a scene ID (numbered in scene creation order, with the level
    /// prefix) or an allocated ID (numbered by the allocating player).</summary>
    public struct NetworkViewID : IEquatable<NetworkViewID>
    {
        internal const int KindUnassigned = 0;
        internal const int KindScene = 1;
        internal const int KindAllocated = 2;

        internal readonly int kind;
        internal readonly int ownerIndex;   // allocated: the allocating player's index; scene: the level prefix
        internal readonly int id;

        internal NetworkViewID(int kind, int ownerIndex, int id)
        {
            this.kind = kind;
            this.ownerIndex = ownerIndex;
            this.id = id;
        }

        public static NetworkViewID unassigned { get { return default(NetworkViewID); } }

        internal bool isAssigned { get { return kind != KindUnassigned; } }

        /// <summary>Scene views belong to the server; allocated views to the player that allocated them.</summary>
        public NetworkPlayer owner
        {
            get { return new NetworkPlayer(kind == KindAllocated ? ownerIndex : 0); }
        }

        public bool isMine { get { return kind != KindUnassigned && owner == Network.player; } }

        public bool Equals(NetworkViewID other)
        {
            return kind == other.kind && ownerIndex == other.ownerIndex && id == other.id;
        }

        public override bool Equals(object obj)
        {
            return obj is NetworkViewID && Equals((NetworkViewID)obj);
        }

        public override int GetHashCode()
        {
            return (kind * 397 ^ ownerIndex) * 397 ^ id;
        }

        public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.Equals(b); }

        public static bool operator !=(NetworkViewID a, NetworkViewID b) { return !a.Equals(b); }

        public override string ToString()
        {
            if (kind == KindScene)
                return "SceneID: " + id + " Level Prefix: " + ownerIndex;
            if (kind == KindAllocated)
                return "AllocatedID: " + id;
            return "AllocatedID: 0";
        }
    }

    /// <summary>A peer of the session, known by its index (the server is 0; clients count up from 1).</summary>
    public struct NetworkPlayer : IEquatable<NetworkPlayer>
    {
        internal readonly int index;

        internal NetworkPlayer(int index)
        {
            this.index = index;
        }

        public string ipAddress { get { return Network.AddressOf(index); } }

        public int port { get { return Network.PortOf(index); } }

        /// <summary>
        /// externalIP and externalPort only repeat ipAddress and port in this stub, unlike Unity,
        /// where they give the address and port seen from outside once an external connection has
        /// been made.
        /// </summary>
        public string externalIP { get { return ipAddress; } }

        public int externalPort { get { return port; } }

        /// <summary>
        /// guid is the player's index as text in this stub, unlike Unity, where it is a separate
        /// identifier string used for NAT punchthrough.
        /// </summary>
        public string guid { get { return index.ToString(); } }

        public bool Equals(NetworkPlayer other) { return index == other.index; }

        public override bool Equals(object obj) { return obj is NetworkPlayer && Equals((NetworkPlayer)obj); }

        public override int GetHashCode() { return index; }

        public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.index == b.index; }

        public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.index != b.index; }

        /// <summary>As in Unity: the player's index number.</summary>
        public override string ToString() { return index.ToString(); }
    }

    /// <summary>Who sent an RPC, when, and through which view.</summary>
    public struct NetworkMessageInfo
    {
        private readonly NetworkPlayer m_sender;
        private readonly double m_timestamp;
        private readonly NetworkView m_networkView;

        internal NetworkMessageInfo(NetworkPlayer sender, double timestamp, NetworkView view)
        {
            m_sender = sender;
            m_timestamp = timestamp;
            m_networkView = view;
        }

        public NetworkPlayer sender { get { return m_sender; } }

        public double timestamp { get { return m_timestamp; } }

        public NetworkView networkView { get { return m_networkView; } }
    }
}
