// Stand-in for the wire of Unity's legacy networking (UnityEngine): messages and TCP connections between processes on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Writes each NetMessage field by field with a BinaryWriter, tagging RPC arguments by type; a
    /// NetConnection queues messages under a lock until Flush sends them as one packet made of a
    /// length, a count and each message's length-prefixed bytes. A background reader thread hands
    /// each packet to a callback and calls the close callback when the stream ends, fails or is
    /// closed. Connect waits for one handshake packet: a Welcome message's target gives the player
    /// index, and a Refused message's group gives the error code. NetListener accepts loopback
    /// clients on its own thread and wraps each in a NetConnection.
    /// </summary>
    internal enum NetMessageKind : byte
    {
        Welcome = 1,        // server -> joiner: your player index
        Refused = 2,        // server -> joiner: the connection is refused (error code in 'group')
        Rpc = 3,
        Instantiate = 4,
        Destroy = 5,        // viewIDs: the views of the destroyed object
        RemoveRpcs = 6,     // client -> server: what RemoveRPCs(...) removes ('filter')
        Bye = 7,            // the other side closes the connection on purpose
        State = 8,          // state synchronization: the observed Transform of viewID (position, rotation, scale in args)
    }

    /// <summary>One network message; the server keeps buffered RPCs and instantiations as these, in order.</summary>
    internal sealed class NetMessage
    {
        internal const int NoTarget = -1;

        // RemoveRpcs filters
        internal const int FilterPlayer = 1;
        internal const int FilterPlayerGroup = 2;
        internal const int FilterView = 3;
        internal const int FilterGroup = 4;

        public NetMessageKind kind;
        public int sender;                       // player index of the peer that sent it
        public int group;
        public RPCMode mode;
        public int target = NoTarget;            // player index for RPC(name, NetworkPlayer, ...)
        public NetworkViewID viewID;             // Rpc: the view; RemoveRpcs: the view filter
        public string name;                      // Rpc: method name; Instantiate: prefab name
        public object[] args = new object[0];
        public Vector3 position;
        public Quaternion rotation;
        public NetworkViewID[] viewIDs = new NetworkViewID[0];
        public int filter;
        public Object prefab;                    // same-process reference of the instantiated prefab (not sent)

        public override string ToString()
        {
            switch (kind)
            {
                case NetMessageKind.Rpc:
                    return "RPC " + name + " view " + viewID + " mode " + mode + " group " + group + " sender " + sender
                        + " args (" + string.Join(", ", Array.ConvertAll(args, a => a == null ? "null" : a.ToString())) + ")";
                case NetMessageKind.Instantiate:
                    return "Instantiate " + name + " views [" + string.Join(", ", Array.ConvertAll(viewIDs, v => v.ToString()))
                        + "] group " + group + " sender " + sender;
                default:
                    return kind + " sender " + sender;
            }
        }

        // ---- serialization ----

        private const byte TagNull = 0, TagInt = 1, TagFloat = 2, TagBool = 3, TagString = 4, TagPlayer = 5,
            TagViewID = 6, TagVector3 = 7, TagQuaternion = 8;

        /// <summary>Whether an RPC argument can travel: int, float, bool, string, NetworkPlayer, NetworkViewID, Vector3, Quaternion.</summary>
        internal static bool CanSend(object arg)
        {
            return arg == null || arg is int || arg is float || arg is bool || arg is string || arg is NetworkPlayer
                || arg is NetworkViewID || arg is Vector3 || arg is Quaternion;
        }

        internal byte[] Serialize()
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms, Encoding.UTF8))
            {
                w.Write((byte)kind);
                w.Write(sender);
                w.Write(group);
                w.Write((int)mode);
                w.Write(target);
                WriteViewID(w, viewID);
                w.Write(name != null);
                if (name != null)
                    w.Write(name);
                w.Write(args.Length);
                foreach (object a in args)
                    WriteArg(w, a);
                WriteVector3(w, position);
                WriteQuaternion(w, rotation);
                w.Write(viewIDs.Length);
                foreach (NetworkViewID v in viewIDs)
                    WriteViewID(w, v);
                w.Write(filter);
            }
            return ms.ToArray();
        }

        internal static NetMessage Deserialize(byte[] data)
        {
            using (var r = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
            {
                var m = new NetMessage();
                m.kind = (NetMessageKind)r.ReadByte();
                m.sender = r.ReadInt32();
                m.group = r.ReadInt32();
                m.mode = (RPCMode)r.ReadInt32();
                m.target = r.ReadInt32();
                m.viewID = ReadViewID(r);
                if (r.ReadBoolean())
                    m.name = r.ReadString();
                m.args = new object[r.ReadInt32()];
                for (int i = 0; i < m.args.Length; i++)
                    m.args[i] = ReadArg(r);
                m.position = ReadVector3(r);
                m.rotation = ReadQuaternion(r);
                m.viewIDs = new NetworkViewID[r.ReadInt32()];
                for (int i = 0; i < m.viewIDs.Length; i++)
                    m.viewIDs[i] = ReadViewID(r);
                m.filter = r.ReadInt32();
                return m;
            }
        }

        private static void WriteArg(BinaryWriter w, object a)
        {
            if (a == null) { w.Write(TagNull); }
            else if (a is int) { w.Write(TagInt); w.Write((int)a); }
            else if (a is float) { w.Write(TagFloat); w.Write((float)a); }
            else if (a is bool) { w.Write(TagBool); w.Write((bool)a); }
            else if (a is string) { w.Write(TagString); w.Write((string)a); }
            else if (a is NetworkPlayer) { w.Write(TagPlayer); w.Write(((NetworkPlayer)a).index); }
            else if (a is NetworkViewID) { w.Write(TagViewID); WriteViewID(w, (NetworkViewID)a); }
            else if (a is Vector3) { w.Write(TagVector3); WriteVector3(w, (Vector3)a); }
            else if (a is Quaternion) { w.Write(TagQuaternion); WriteQuaternion(w, (Quaternion)a); }
            else throw new ArgumentException("RPC argument of type " + a.GetType().Name + " cannot be sent");
        }

        private static object ReadArg(BinaryReader r)
        {
            byte tag = r.ReadByte();
            switch (tag)
            {
                case TagNull: return null;
                case TagInt: return r.ReadInt32();
                case TagFloat: return r.ReadSingle();
                case TagBool: return r.ReadBoolean();
                case TagString: return r.ReadString();
                case TagPlayer: return new NetworkPlayer(r.ReadInt32());
                case TagViewID: return ReadViewID(r);
                case TagVector3: return ReadVector3(r);
                case TagQuaternion: return ReadQuaternion(r);
                default: throw new InvalidDataException("unknown RPC argument tag " + tag);
            }
        }

        private static void WriteViewID(BinaryWriter w, NetworkViewID v)
        {
            w.Write(v.kind);
            w.Write(v.ownerIndex);
            w.Write(v.id);
        }

        private static NetworkViewID ReadViewID(BinaryReader r)
        {
            int kind = r.ReadInt32();
            int owner = r.ReadInt32();
            int id = r.ReadInt32();
            return new NetworkViewID(kind, owner, id);
        }

        private static void WriteVector3(BinaryWriter w, Vector3 v)
        {
            w.Write(v.x);
            w.Write(v.y);
            w.Write(v.z);
        }

        private static Vector3 ReadVector3(BinaryReader r)
        {
            float x = r.ReadSingle(), y = r.ReadSingle(), z = r.ReadSingle();
            return new Vector3(x, y, z);
        }

        private static void WriteQuaternion(BinaryWriter w, Quaternion q)
        {
            w.Write(q.x);
            w.Write(q.y);
            w.Write(q.z);
            w.Write(q.w);
        }

        private static Quaternion ReadQuaternion(BinaryReader r)
        {
            float x = r.ReadSingle(), y = r.ReadSingle(), z = r.ReadSingle(), w = r.ReadSingle();
            return new Quaternion(x, y, z, w);
        }
    }

    /// <summary>One TCP connection to another peer. Messages are queued and go out together with Flush, as one
    /// length-prefixed packet, so that the other side runs what one frame sent in one go (as Unity's network update
    /// does); a background thread reads.</summary>
    internal sealed class NetConnection
    {
        private readonly TcpClient m_client;
        private readonly NetworkStream m_stream;
        private readonly object m_writeLock = new object();
        private readonly List<NetMessage> m_outgoing = new List<NetMessage>();
        private volatile bool m_closed;

        public int playerIndex;
        public readonly string address;
        public readonly int port;

        internal NetConnection(TcpClient client)
        {
            m_client = client;
            m_client.NoDelay = true;
            m_stream = client.GetStream();
            var remote = client.Client.RemoteEndPoint as IPEndPoint;
            address = remote != null ? (remote.Address.IsIPv4MappedToIPv6 ? remote.Address.MapToIPv4() : remote.Address).ToString() : "127.0.0.1";
            port = remote != null ? remote.Port : 0;
        }

        internal int localPort
        {
            get
            {
                var local = m_client.Client.LocalEndPoint as IPEndPoint;
                return local != null ? local.Port : 0;
            }
        }

        internal bool closed { get { return m_closed; } }

        /// <summary>Queues one message for the next Flush; false if the connection is gone.</summary>
        internal bool Send(NetMessage message)
        {
            if (m_closed)
                return false;
            lock (m_writeLock)
                m_outgoing.Add(message);
            return true;
        }

        /// <summary>Queues the message and writes everything queued at once.</summary>
        internal bool SendNow(NetMessage message)
        {
            return Send(message) && Flush();
        }

        /// <summary>Writes the queued messages as one packet; false if the connection is gone.</summary>
        internal bool Flush()
        {
            lock (m_writeLock)
            {
                if (m_outgoing.Count == 0 || m_closed)
                {
                    m_outgoing.Clear();
                    return !m_closed;
                }
                var ms = new MemoryStream();
                using (var w = new BinaryWriter(ms))
                {
                    w.Write(0);     // the packet's length, set below
                    w.Write(m_outgoing.Count);
                    foreach (NetMessage m in m_outgoing)
                    {
                        byte[] data = m.Serialize();
                        w.Write(data.Length);
                        w.Write(data);
                    }
                    w.Seek(0, SeekOrigin.Begin);
                    w.Write((int)ms.Length - 4);
                }
                m_outgoing.Clear();
                try
                {
                    byte[] packet = ms.ToArray();
                    m_stream.Write(packet, 0, packet.Length);
                    m_stream.Flush();
                    return true;
                }
                catch (Exception)
                {
                    Close();
                    return false;
                }
            }
        }

        /// <summary>Reads the first message of one packet, blocking up to the timeout (the handshake, which comes
        /// alone); null on failure.</summary>
        internal NetMessage ReadOne(int timeoutMs)
        {
            try
            {
                m_stream.ReadTimeout = timeoutMs;
                List<NetMessage> packet = Read();
                m_stream.ReadTimeout = Timeout.Infinite;
                return packet != null && packet.Count > 0 ? packet[0] : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        // one packet: its messages in order; null at the end of the stream
        private List<NetMessage> Read()
        {
            byte[] head = ReadExactly(4);
            if (head == null)
                return null;
            int length = BitConverter.ToInt32(head, 0);
            if (length < 4 || length > 64 * 1024 * 1024)
                throw new InvalidDataException("bad packet length " + length);
            byte[] body = ReadExactly(length);
            if (body == null)
                return null;
            using (var r = new BinaryReader(new MemoryStream(body)))
            {
                int count = r.ReadInt32();
                var packet = new List<NetMessage>(count);
                for (int i = 0; i < count; i++)
                    packet.Add(NetMessage.Deserialize(r.ReadBytes(r.ReadInt32())));
                return packet;
            }
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int n = m_stream.Read(buffer, done, count - done);
                if (n <= 0)
                    return null;
                done += n;
            }
            return buffer;
        }

        /// <summary>Starts the reader thread: each packet to <paramref name="onPacket"/>, then <paramref name="onClosed"/> once.</summary>
        internal void StartReading(Action<List<NetMessage>> onPacket, Action onClosed)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    while (!m_closed)
                    {
                        List<NetMessage> packet = Read();
                        if (packet == null)
                            break;
                        onPacket(packet);
                    }
                }
                catch (Exception)
                {
                }
                Close();
                onClosed();
            });
            thread.IsBackground = true;
            thread.Name = "Network reader " + playerIndex;
            thread.Start();
        }

        internal void Close()
        {
            if (m_closed)
                return;
            m_closed = true;
            try { m_client.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            try { m_client.Close(); } catch (Exception) { }
        }

        /// <summary>Connects to a server and does the handshake; the error says why not.</summary>
        internal static NetConnection Connect(string host, int port, int timeoutMs, out int playerIndex,
            out NetworkConnectionError error)
        {
            playerIndex = 0;
            var client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(host, port).Wait(timeoutMs))
                    throw new TimeoutException();
            }
            catch (Exception)
            {
                client.Close();
                error = NetworkConnectionError.ConnectionFailed;
                return null;
            }
            var connection = new NetConnection(client);
            NetMessage hello = connection.ReadOne(timeoutMs);
            if (hello != null && hello.kind == NetMessageKind.Welcome)
            {
                playerIndex = hello.target;
                connection.playerIndex = 0;
                error = NetworkConnectionError.NoError;
                return connection;
            }
            connection.Close();
            error = hello != null && hello.kind == NetMessageKind.Refused
                ? (NetworkConnectionError)hello.group
                : NetworkConnectionError.ConnectionFailed;
            return null;
        }
    }

    /// <summary>The server's listening socket on 127.0.0.1 and its accept thread.</summary>
    internal sealed class NetListener
    {
        private readonly TcpListener m_listener;
        private volatile bool m_stopped;

        private NetListener(TcpListener listener)
        {
            m_listener = listener;
        }

        /// <summary>Listens on 127.0.0.1:port; null if the port cannot be had.</summary>
        internal static NetListener Start(int port, Action<NetConnection> onAccepted)
        {
            TcpListener listener;
            try
            {
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
            }
            catch (Exception)
            {
                return null;
            }
            var result = new NetListener(listener);
            var thread = new Thread(() =>
            {
                while (!result.m_stopped)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    try
                    {
                        onAccepted(new NetConnection(client));
                    }
                    catch (Exception)
                    {
                        try { client.Close(); } catch (Exception) { }
                    }
                }
            });
            thread.IsBackground = true;
            thread.Name = "Network listener " + port;
            thread.Start();
            return result;
        }

        internal void Stop()
        {
            m_stopped = true;
            try { m_listener.Stop(); } catch (Exception) { }
        }
    }
}
