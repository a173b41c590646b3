// Stand-in for Unity's Network class (UnityEngine legacy networking): the session, RPC routing, the RPC buffer, Network.Instantiate/Destroy.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// One process is the server (InitializeServer), a client (Connect) or unconnected. Everything the scripts do
    /// runs on the main thread; a server listens on 127.0.0.1 at its port and joiners connect over TCP. What arrives
    /// from other processes, and the connection events, wait in a queue that Engine.Frame drains through
    /// InternalFrame; what this peer sends goes out there too (before and after), what one frame sent in one packet.
    /// The server keeps the buffered RPCs and instantiations, in order, and replays them to a joiner. Views whose
    /// observed component is a Transform send its state to the other peers (state synchronization).
    /// </summary>
    public sealed class Network
    {
        private Network()
        {
        }

        // ---- session state (main thread; written under s_sync where background threads read it) ----
        internal static readonly object s_sync = new object();
        private static NetworkPeerType s_peerType = NetworkPeerType.Disconnected;
        private static int s_playerIndex;
        private static volatile int s_maxConnections = 32;
        private static int s_listenPort;
        private static int s_levelPrefix;
        private static bool s_messageQueueRunning = true;
        private static bool s_levelLoadSeen;       // messages waited for a level load: they wait for its Start too
        private static float s_sendRate = 15f;
        private static double s_nextStateSend;
        private static volatile bool s_resendStates;
        private static readonly Dictionary<NetworkView, (Vector3 position, Quaternion rotation, Vector3 scale)> s_sentStates =
            new Dictionary<NetworkView, (Vector3, Quaternion, Vector3)>();
        private static volatile int s_session;
        private static int s_allocated;
        private static readonly HashSet<int> s_disabledGroups = new HashSet<int>();
        private static readonly HashSet<(int player, int group)> s_disabledPlayerGroups = new HashSet<(int, int)>();
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();

        // ---- views ----
        private static readonly Dictionary<NetworkViewID, NetworkView> s_views = new Dictionary<NetworkViewID, NetworkView>();
        private static readonly List<(NetworkView view, int prefix)> s_pendingSceneViews = new List<(NetworkView, int)>();
        private static int s_sceneCounter;
        private static object s_sceneBuildMarker;
        private static bool s_sceneBuildOpen;     // false once seen outside a scene build: the next build starts over
        private static Queue<NetworkViewID> s_instantiateIds;

        // ---- buffer, transport and incoming queue ----
        private static readonly List<NetMessage> s_buffer = new List<NetMessage>();            // server only; under s_sync
        private static readonly List<NetConnection> s_clients = new List<NetConnection>();     // server only; under s_sync
        private static NetConnection s_server;                                                 // client only
        private static NetListener s_listener;
        private static int s_nextPlayer = 1;
        private static readonly ConcurrentQueue<(int session, Action action)> s_incoming = new ConcurrentQueue<(int, Action)>();
        private static readonly object s_incomingLock = new object();

        private sealed class NoArgument
        {
        }

        private static readonly object NoArg = new NoArgument();

        // ================================================================ state

        public static NetworkPeerType peerType { get { return s_peerType; } }

        public static bool isServer { get { return s_peerType == NetworkPeerType.Server; } }

        public static bool isClient { get { return s_peerType == NetworkPeerType.Client; } }

        /// <summary>This peer: index 0 on the server and when unconnected; a client gets its index from the server.</summary>
        public static NetworkPlayer player { get { return new NetworkPlayer(s_playerIndex); } }

        /// <summary>Server: the connected clients; client: the server; unconnected: none.</summary>
        public static NetworkPlayer[] connections
        {
            get
            {
                lock (s_sync)
                {
                    if (s_peerType == NetworkPeerType.Server)
                        return s_clients.ConvertAll(c => new NetworkPlayer(c.playerIndex)).ToArray();
                    if (s_peerType == NetworkPeerType.Client)
                        return new[] { new NetworkPlayer(0) };
                    return new NetworkPlayer[0];
                }
            }
        }

        /// <summary>How many clients may join; -1 (or 0) lets no more in.</summary>
        public static int maxConnections
        {
            get { return s_maxConnections; }
            set { s_maxConnections = value; }
        }

        /// <summary>While false, nothing from the network (nor connection events) is processed.</summary>
        public static bool isMessageQueueRunning
        {
            get { return s_messageQueueRunning; }
            set { s_messageQueueRunning = value; }
        }

        /// <summary>
        /// Time is measured on this peer only, by a stopwatch that starts with this class's static
        /// fields, and no peer shares it with another. Unity's Network.time is synchronized between
        /// the server and its clients.
        /// </summary>
        public static double time { get { return s_clock.Elapsed.TotalSeconds; } }

        /// <summary>How often a second the observed Transforms of this peer's views are sent (if they changed).</summary>
        public static float sendRate
        {
            get { return s_sendRate; }
            set { s_sendRate = value; }
        }

        public static int GetLastPing(NetworkPlayer player)
        {
            // This stub always reports 0, whereas Unity's GetLastPing returns the ping it measured
            // to that player.
            return 0;
        }

        public static int GetAveragePing(NetworkPlayer player)
        {
            // This stub always reports 0, whereas Unity returns an average of the pings it
            // measured.
            return 0;
        }

        public static void SetLevelPrefix(int prefix)
        {
            // In this stub the prefix is only recorded by OnViewCreated and put into the IDs of
            // scene views created afterwards. No incoming message is dropped for carrying a
            // different prefix, which Unity does to discard messages meant for the previous level.
            s_levelPrefix = prefix;
        }

        /// <summary>While a group is disabled, its RPCs and instantiations are neither sent nor buffered
        /// (calls for this peer still run here).</summary>
        public static void SetSendingEnabled(int group, bool enabled)
        {
            if (enabled)
                s_disabledGroups.Remove(group);
            else
                s_disabledGroups.Add(group);
        }

        public static void SetSendingEnabled(NetworkPlayer player, int group, bool enabled)
        {
            lock (s_sync)
            {
                if (enabled)
                    s_disabledPlayerGroups.Remove((player.index, group));
                else
                    s_disabledPlayerGroups.Add((player.index, group));
            }
        }

        // ================================================================ connecting

        /// <summary>Makes this process the server; OnServerInitialized reaches every script in the next frame.
        /// Joiners can connect on 127.0.0.1:listenPort (if that port is taken, the server runs without joiners).</summary>
        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            if (s_peerType != NetworkPeerType.Disconnected)
            {
                Debug.LogError("Failed to initialize network interface: this peer is already " + s_peerType);
                return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            }
            int session = StartSession();
            lock (s_sync)
            {
                s_peerType = NetworkPeerType.Server;
                s_playerIndex = 0;
                s_maxConnections = connections;
                s_listenPort = listenPort;
                s_nextPlayer = 1;
            }
            // The useNat argument is never read in this stub, so no NAT punchthrough is attempted,
            // unlike Unity, which uses it to request one.
            s_listener = NetListener.Start(listenPort, connection => OnAccepted(session, connection));
            if (s_listener == null)
                Console.Error.WriteLine("Network: port " + listenPort + " on 127.0.0.1 is taken; this server takes no joiners");
            Enqueue(session, () => BroadcastScripts("OnServerInitialized", NoArg));
            return NetworkConnectionError.NoError;
        }

        /// <summary>Connects to a server over TCP (the handshake happens here); OnConnectedToServer or
        /// OnFailedToConnect reaches every script in the next frame.</summary>
        public static NetworkConnectionError Connect(string IP, int remotePort)
        {
            if (s_peerType != NetworkPeerType.Disconnected)
            {
                Debug.LogError("Failed to connect: this peer is already " + s_peerType);
                return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            }
            if (string.IsNullOrEmpty(IP))
                return NetworkConnectionError.EmptyConnectTarget;
            int session = StartSession();
            int index;
            NetworkConnectionError error;
            NetConnection connection = NetConnection.Connect(IP, remotePort, 3000, out index, out error);
            if (connection == null)
            {
                Enqueue(session, () => BroadcastScripts("OnFailedToConnect", error));
                return NetworkConnectionError.NoError;
            }
            lock (s_sync)
            {
                s_server = connection;
                s_peerType = NetworkPeerType.Client;
                s_playerIndex = index;
            }
            Enqueue(session, () => BroadcastScripts("OnConnectedToServer", NoArg));
            connection.StartReading(
                packet => EnqueuePacket(session, packet, m => () => ClientReceive(m)),
                () => Enqueue(session, () => ClientLost(NetworkDisconnection.LostConnection)));
            return NetworkConnectionError.NoError;
        }

        public static NetworkConnectionError Connect(string[] IPs, int remotePort)
        {
            return Connect(IPs != null && IPs.Length > 0 ? IPs[0] : null, remotePort);
        }

        public static void Disconnect()
        {
            Disconnect(200);
        }

        /// <summary>Ends the session: OnDisconnectedFromServer(Disconnected) reaches every script at once (the
        /// peer type still says what this peer was), then this peer is unconnected.</summary>
        public static void Disconnect(int timeout)
        {
            if (s_peerType == NetworkPeerType.Disconnected)
                return;
            // The timeout argument is ignored here. The bye goes out at once through SendNow and
            // every connection closes right after, whereas Unity waits up to that timeout for the
            // disconnection notification to be delivered.
            CloseTransport(true);
            BroadcastScripts("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
            EndSession();
        }

        /// <summary>Server: drops that client (OnPlayerDisconnected follows in the next frame). Client: closing
        /// the connection to the server is a Disconnect.</summary>
        public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
        {
            if (s_peerType == NetworkPeerType.Server)
            {
                if (target.index == s_playerIndex)
                    return;
                NetConnection connection;
                lock (s_sync)
                {
                    connection = s_clients.Find(c => c.playerIndex == target.index);
                    if (connection != null)
                        s_clients.Remove(connection);
                }
                if (connection == null)
                    return;
                if (sendDisconnectionNotification)
                    connection.SendNow(new NetMessage { kind = NetMessageKind.Bye, sender = s_playerIndex });
                connection.Close();
                Enqueue(s_session, () => BroadcastScripts("OnPlayerDisconnected", target));
            }
            else if (s_peerType == NetworkPeerType.Client)
            {
                if (target.index == 0 || target.index == s_playerIndex)
                    Disconnect();
            }
        }

        // ================================================================ view IDs

        public static NetworkViewID AllocateViewID()
        {
            s_allocated++;
            int id = s_playerIndex == 0 ? s_allocated : s_playerIndex * 1000000 + s_allocated;
            return new NetworkViewID(NetworkViewID.KindAllocated, s_playerIndex, id);
        }

        // ================================================================ instantiate and destroy

        /// <summary>Clones the prefab; every NetworkView of the clone gets a new allocated ID (already inside its
        /// Awake). The call is buffered under its group and sent to the other peers.</summary>
        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
        {
            if (prefab == null)
                throw new ArgumentException("The prefab you want to instantiate is null.");
            GameObject prefabObject = GameObjectOf(prefab);
            int count = prefabObject != null ? prefabObject.GetComponentsInChildren<NetworkView>(true).Length : 0;
            var ids = new NetworkViewID[count];
            for (int i = 0; i < count; i++)
                ids[i] = AllocateViewID();
            var message = new NetMessage
            {
                kind = NetMessageKind.Instantiate,
                sender = s_playerIndex,
                group = group,
                name = prefab.name,
                position = position,
                rotation = rotation,
                viewIDs = ids,
                prefab = prefab,
            };
            if (IsSendingEnabled(group))
                Transmit(message, true, -1);
            return InstantiateWithIDs(prefab, position, rotation, ids);
        }

        /// <summary>Destroys the object of that view here and on the other peers, and drops its buffered
        /// instantiation and RPCs.</summary>
        public static void Destroy(NetworkViewID viewID)
        {
            NetworkView view = FindView(viewID);
            if (view == null)
            {
                Debug.LogWarning("Couldn't destroy object because the associated network view " + viewID + " was not found");
                return;
            }
            DestroyObject(view.gameObject, true, -1);
        }

        public static void Destroy(GameObject gameObject)
        {
            if (gameObject == null)
                return;
            DestroyObject(gameObject, true, -1);
        }

        /// <summary>Destroys every object whose views that player allocated (Network.Instantiate).</summary>
        public static void DestroyPlayerObjects(NetworkPlayer playerID)
        {
            AssignPendingSceneIDs();
            var objects = new List<GameObject>();
            foreach (KeyValuePair<NetworkViewID, NetworkView> pair in new List<KeyValuePair<NetworkViewID, NetworkView>>(s_views))
            {
                if (pair.Key.kind != NetworkViewID.KindAllocated || pair.Key.ownerIndex != playerID.index || pair.Value == null)
                    continue;
                GameObject go = pair.Value.gameObject;
                if (go != null && !objects.Contains(go))
                    objects.Add(go);
            }
            foreach (GameObject go in objects)
                if (go != null)
                    DestroyObject(go, true, -1);
        }

        // ================================================================ the RPC buffer

        /// <summary>Drops the buffered RPCs and instantiations that player sent.</summary>
        public static void RemoveRPCs(NetworkPlayer playerID)
        {
            RemoveBuffered(new NetMessage { filter = NetMessage.FilterPlayer, target = playerID.index });
        }

        public static void RemoveRPCs(NetworkPlayer playerID, int group)
        {
            RemoveBuffered(new NetMessage { filter = NetMessage.FilterPlayerGroup, target = playerID.index, group = group });
        }

        /// <summary>Drops the buffered RPCs of that view and the buffered instantiation that made it.</summary>
        public static void RemoveRPCs(NetworkViewID viewID)
        {
            RemoveBuffered(new NetMessage { filter = NetMessage.FilterView, viewID = viewID });
        }

        public static void RemoveRPCsInGroup(int group)
        {
            RemoveBuffered(new NetMessage { filter = NetMessage.FilterGroup, group = group });
        }

        // ================================================================ hooks for the engine, NetworkView and tests

        /// <summary>Called by Engine.Frame once a frame: gives pending scene views their IDs, then runs what came in
        /// (connection events, RPCs, instantiations, destroys) while the message queue runs and no level load waits.
        /// What waited for a level load waits one frame more, so that the loaded level's scripts have started first
        /// (as the level has in Unity by the time the next messages come in).</summary>
        internal static void InternalFrame()
        {
            AssignPendingSceneIDs();
            FlushAll();
            if (EngineHooks.LevelLoadPending)
                s_levelLoadSeen = true;
            else if (s_levelLoadSeen)
            {
                s_levelLoadSeen = false;
                return;
            }
            int count;
            lock (s_incomingLock)
                count = s_incoming.Count;
            while (count-- > 0 && s_messageQueueRunning && !EngineHooks.LevelLoadPending)
            {
                (int session, Action action) item;
                if (!s_incoming.TryDequeue(out item))
                    break;
                if (item.session != s_session)
                    continue;
                try
                {
                    item.action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                if (EngineHooks.LevelLoadPending)
                    s_levelLoadSeen = true;
            }
            SendStates();
            FlushAll();
        }

        /// <summary>State synchronization: each view of this peer whose observed component is a Transform (and whose
        /// synchronization is not Off) sends position, rotation and scale to the other peers when they changed, at
        /// most sendRate times a second (unscaled game time); a joiner gets every state anew.</summary>
        private static void SendStates()
        {
            if (s_peerType == NetworkPeerType.Disconnected || Time.realtimeSinceStartup < s_nextStateSend)
                return;
            s_nextStateSend = Time.realtimeSinceStartup + 1.0 / Math.Max(1f, s_sendRate);
            if (s_resendStates)
            {
                s_resendStates = false;
                s_sentStates.Clear();
            }
            foreach (NetworkView view in new List<NetworkView>(s_views.Values))
            {
                // Only a Transform as the observed component is synchronized. A view observing a
                // script sends nothing here, where Unity would call the script's
                // OnSerializeNetworkView. Unreliable and ReliableDeltaCompressed both skip
                // unchanged states in this stub, while Unity's Unreliable mode sends the full
                // state on every tick.
                var t = view != null ? view.observed as Transform : null;
                if (t == null || view.stateSynchronization == NetworkStateSynchronization.Off || !view.isMine
                    || !view.enabled || !view.gameObject.activeInHierarchy || !IsSendingEnabled(view.group))
                    continue;
                var state = (t.position, t.rotation, t.localScale);
                (Vector3 position, Quaternion rotation, Vector3 scale) sent;
                if (s_sentStates.TryGetValue(view, out sent) && sent.position == state.position
                    && sent.rotation == state.rotation && sent.scale == state.localScale)
                    continue;
                s_sentStates[view] = state;
                Transmit(new NetMessage
                {
                    kind = NetMessageKind.State,
                    sender = s_playerIndex,
                    group = view.group,
                    viewID = view.viewID,
                    position = state.position,
                    rotation = state.rotation,
                    args = new object[] { state.localScale },
                }, false, -1);
            }
        }

        private static void ApplyState(NetMessage m)
        {
            NetworkView view = FindView(m.viewID);
            var t = view != null ? view.observed as Transform : null;
            if (t == null || view.stateSynchronization == NetworkStateSynchronization.Off)
                return;
            t.position = m.position;
            t.rotation = m.rotation;
            if (m.args.Length > 0 && m.args[0] is Vector3)
                t.localScale = (Vector3)m.args[0];
        }

        /// <summary>The buffered calls in order, one line each (for tests).</summary>
        internal static string[] BufferedMessages()
        {
            lock (s_sync)
                return s_buffer.ConvertAll(m => m.ToString()).ToArray();
        }

        /// <summary>Back to a fresh unconnected state without any callbacks, view registry emptied (for tests that run
        /// several scenarios; call it with Engine.Reset).</summary>
        internal static void InternalReset()
        {
            CloseTransport(false);
            EndSession();
            s_disabledGroups.Clear();
            lock (s_sync)
                s_disabledPlayerGroups.Clear();
            s_levelPrefix = 0;
            s_messageQueueRunning = true;
            s_levelLoadSeen = false;
            s_sentStates.Clear();
            s_nextStateSend = 0;
            s_maxConnections = 32;
            s_views.Clear();
            s_pendingSceneViews.Clear();
            s_sceneBuildMarker = null;
            s_sceneBuildOpen = false;
            s_sceneCounter = 0;
            while (s_incoming.TryDequeue(out _))
            {
            }
        }

        internal static void OnViewCreated(NetworkView view)
        {
            if (s_instantiateIds != null)
            {
                if (s_instantiateIds.Count > 0)
                    SetViewID(view, s_instantiateIds.Dequeue());
                return;
            }
            object marker = EngineHooks.SceneBuildMarker;
            if (marker == null)
                return;
            if (!s_sceneBuildOpen || !Equals(marker, s_sceneBuildMarker))
            {
                // a new scene build: the views of the last one get their numbers, then numbering starts over
                AssignPendingSceneIDs();
                s_sceneBuildMarker = marker;
                s_sceneBuildOpen = true;
                s_sceneCounter = 0;
            }
            s_pendingSceneViews.Add((view, s_levelPrefix));
        }

        internal static void OnViewRemoved(NetworkView view)
        {
            s_sentStates.Remove(view);
            s_pendingSceneViews.RemoveAll(p => ReferenceEquals(p.view, view));
            NetworkViewID id = view.rawViewID;
            NetworkView registered;
            if (id.isAssigned && s_views.TryGetValue(id, out registered) && ReferenceEquals(registered, view))
                s_views.Remove(id);
        }

        /// <summary>Numbers the scene views created so far in creation order (prefabs and views that already have an
        /// ID are skipped), so the same scene built on every peer gives the same IDs.</summary>
        internal static void AssignPendingSceneIDs()
        {
            if (EngineHooks.SceneBuildMarker == null)
                s_sceneBuildOpen = false;
            if (s_pendingSceneViews.Count == 0)
                return;
            var pending = s_pendingSceneViews.ToArray();
            s_pendingSceneViews.Clear();
            foreach ((NetworkView view, int prefix) in pending)
            {
                if (view == null || view.rawViewID.isAssigned || EngineHooks.IsPrefab(view.gameObject))
                    continue;
                SetViewID(view, new NetworkViewID(NetworkViewID.KindScene, prefix, ++s_sceneCounter));
            }
        }

        internal static bool IsRegistered(NetworkView view, NetworkViewID id)
        {
            NetworkView registered;
            return id.isAssigned && s_views.TryGetValue(id, out registered) && ReferenceEquals(registered, view);
        }

        internal static void SetViewID(NetworkView view, NetworkViewID id)
        {
            NetworkViewID old = view.rawViewID;
            NetworkView registered;
            if (old.isAssigned && s_views.TryGetValue(old, out registered) && ReferenceEquals(registered, view))
                s_views.Remove(old);
            view.rawViewID = id;
            if (id.isAssigned)
                s_views[id] = view;
        }

        internal static NetworkView FindView(NetworkViewID id)
        {
            AssignPendingSceneIDs();
            NetworkView view;
            if (!id.isAssigned || !s_views.TryGetValue(id, out view))
                return null;
            if (view == null)
            {
                s_views.Remove(id);
                return null;
            }
            return view;
        }

        internal static string AddressOf(int index)
        {
            if (index == s_playerIndex)
                return "127.0.0.1";
            NetConnection connection = ConnectionOf(index);
            return connection != null ? connection.address : "";
        }

        internal static int PortOf(int index)
        {
            if (index == s_playerIndex)
            {
                NetConnection server = s_server;
                return s_peerType == NetworkPeerType.Client && server != null ? server.localPort : s_listenPort;
            }
            NetConnection connection = ConnectionOf(index);
            return connection != null ? connection.port : 0;
        }

        /// <summary>NetworkView.RPC: runs the call here as the mode says (before returning), and sends/buffers it.</summary>
        internal static void SendRPC(NetworkView view, string name, RPCMode mode, NetworkPlayer? target, object[] args)
        {
            NetworkViewID id = view.viewID;
            var info = new NetworkMessageInfo(player, time, view);
            bool runHere;
            if (target.HasValue)
                runHere = target.Value.index == s_playerIndex;
            else
                runHere = mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && !isClient);

            bool remote = target.HasValue ? !runHere : mode != RPCMode.Server || isClient;
            if (remote && s_peerType != NetworkPeerType.Disconnected && IsSendingEnabled(view.group))
            {
                if (!id.isAssigned)
                {
                    // a view without an ID (a module's, made by Instantiate) fails only when there is a peer to send to
                    if (connections.Length > 0)
                        Debug.LogError("RPC '" + name + "' cannot be sent: the network view of '" + view.gameObject.name
                            + "' has no view ID");
                }
                else if (!Array.TrueForAll(args, NetMessage.CanSend))
                {
                    Debug.LogError("RPC '" + name + "' cannot be sent: only int, float, bool, string, NetworkPlayer, "
                        + "NetworkViewID, Vector3 and Quaternion arguments can");
                }
                else
                {
                    var message = new NetMessage
                    {
                        kind = NetMessageKind.Rpc,
                        sender = s_playerIndex,
                        group = view.group,
                        mode = mode,
                        target = target.HasValue ? target.Value.index : NetMessage.NoTarget,
                        viewID = id,
                        name = name,
                        args = (object[])args.Clone(),
                    };
                    if (target.HasValue && isServer)
                        SendTo(target.Value.index, message);
                    else
                        Transmit(message, IsBuffered(mode) && !target.HasValue, -1);
                }
            }
            if (runHere)
                RpcInvoker.Invoke(view, name, args, info);
        }

        // ================================================================ internals

        private static bool IsBuffered(RPCMode mode)
        {
            return mode == RPCMode.AllBuffered || mode == RPCMode.OthersBuffered;
        }

        private static bool IsSendingEnabled(int group)
        {
            return !s_disabledGroups.Contains(group);
        }

        private static NetConnection ConnectionOf(int index)
        {
            lock (s_sync)
            {
                if (s_peerType == NetworkPeerType.Client)
                    return index == 0 ? s_server : null;
                return s_clients.Find(c => c.playerIndex == index);
            }
        }

        private static GameObject GameObjectOf(Object o)
        {
            var go = o as GameObject;
            if (go != null)
                return go;
            var component = o as Component;
            return component != null ? component.gameObject : null;
        }

        private static void Enqueue(int session, Action action)
        {
            lock (s_incomingLock)
                s_incoming.Enqueue((session, action));
        }

        // a packet's messages wait in the queue together: a frame runs all of them or none (unless the queue stops)
        private static void EnqueuePacket(int session, List<NetMessage> packet, Func<NetMessage, Action> run)
        {
            lock (s_incomingLock)
                foreach (NetMessage m in packet)
                    s_incoming.Enqueue((session, run(m)));
        }

        /// <summary>Sends what this peer queued since the last time, one packet to each connection.</summary>
        private static void FlushAll()
        {
            List<NetConnection> connections;
            lock (s_sync)
            {
                connections = new List<NetConnection>(s_clients);
                if (s_server != null)
                    connections.Add(s_server);
            }
            foreach (NetConnection c in connections)
                c.Flush();
        }

        private static int StartSession()
        {
            s_resendStates = true;
            lock (s_sync)
            {
                s_session++;
                s_buffer.Clear();
                s_clients.Clear();
                s_server = null;
                return s_session;
            }
        }

        private static void EndSession()
        {
            lock (s_sync)
            {
                s_session++;
                s_peerType = NetworkPeerType.Disconnected;
                s_playerIndex = 0;
                s_buffer.Clear();
                s_clients.Clear();
                s_server = null;
                s_listener = null;
            }
        }

        private static void CloseTransport(bool sayBye)
        {
            List<NetConnection> clients;
            NetConnection server;
            lock (s_sync)
            {
                clients = new List<NetConnection>(s_clients);
                server = s_server;
            }
            var bye = new NetMessage { kind = NetMessageKind.Bye, sender = s_playerIndex };
            foreach (NetConnection c in clients)
            {
                if (sayBye)
                    c.SendNow(bye);
                c.Close();
            }
            if (server != null)
            {
                if (sayBye)
                    server.SendNow(bye);
                server.Close();
            }
            if (s_listener != null)
                s_listener.Stop();
        }

        /// <summary>Sends to the other peers. Server: buffers (if asked) and sends to every client but one;
        /// client: sends to the server, which buffers and relays.</summary>
        private static void Transmit(NetMessage message, bool buffered, int exceptPlayer)
        {
            if (s_peerType == NetworkPeerType.Server)
            {
                lock (s_sync)
                {
                    if (buffered)
                        s_buffer.Add(message);
                    foreach (NetConnection c in s_clients)
                        if (c.playerIndex != exceptPlayer && !s_disabledPlayerGroups.Contains((c.playerIndex, message.group)))
                            c.Send(message);
                }
            }
            else if (s_peerType == NetworkPeerType.Client)
            {
                NetConnection server = s_server;
                if (server != null)
                    server.Send(message);
            }
        }

        private static void SendTo(int playerIndex, NetMessage message)
        {
            NetConnection connection = ConnectionOf(playerIndex);
            if (connection != null && !s_disabledPlayerGroups.Contains((playerIndex, message.group)))
                connection.Send(message);
        }

        private static void RemoveBuffered(NetMessage filter)
        {
            if (s_peerType == NetworkPeerType.Client)
            {
                filter.kind = NetMessageKind.RemoveRpcs;
                filter.sender = s_playerIndex;
                NetConnection server = s_server;
                if (server != null)
                    server.Send(filter);
                return;
            }
            lock (s_sync)
                s_buffer.RemoveAll(m => Matches(m, filter));
        }

        private static bool Matches(NetMessage m, NetMessage filter)
        {
            switch (filter.filter)
            {
                case NetMessage.FilterPlayer:
                    return m.sender == filter.target;
                case NetMessage.FilterPlayerGroup:
                    return m.sender == filter.target && m.group == filter.group;
                case NetMessage.FilterGroup:
                    return m.group == filter.group;
                case NetMessage.FilterView:
                    return Concerns(m, filter.viewID);
                default:
                    return false;
            }
        }

        private static bool Concerns(NetMessage m, NetworkViewID id)
        {
            if (m.kind == NetMessageKind.Rpc)
                return m.viewID == id;
            if (m.kind == NetMessageKind.Instantiate)
                return Array.IndexOf(m.viewIDs, id) >= 0;
            return false;
        }

        private static Object InstantiateWithIDs(Object prefab, Vector3 position, Quaternion rotation, NetworkViewID[] ids)
        {
            Queue<NetworkViewID> saved = s_instantiateIds;
            s_instantiateIds = new Queue<NetworkViewID>(ids);
            Object clone;
            try
            {
                clone = Object.Instantiate(prefab, position, rotation);
            }
            finally
            {
                s_instantiateIds = saved;
            }
            GameObject go = GameObjectOf(clone);
            if (go != null)
            {
                NetworkView[] views = go.GetComponentsInChildren<NetworkView>(true);
                for (int i = 0; i < views.Length && i < ids.Length; i++)
                    if (views[i].rawViewID != ids[i] || !IsRegistered(views[i], ids[i]))
                        SetViewID(views[i], ids[i]);
            }
            return clone;
        }

        private static void DestroyObject(GameObject go, bool transmit, int exceptPlayer)
        {
            var ids = new List<NetworkViewID>();
            foreach (NetworkView view in go.GetComponentsInChildren<NetworkView>(true))
            {
                NetworkViewID id = view.viewID;
                if (id.isAssigned)
                    ids.Add(id);
            }
            if (ids.Count > 0 && transmit)
            {
                lock (s_sync)
                    s_buffer.RemoveAll(m => ids.Exists(id => Concerns(m, id)));
                var message = new NetMessage { kind = NetMessageKind.Destroy, sender = s_playerIndex, viewIDs = ids.ToArray() };
                Transmit(message, false, exceptPlayer);
            }
            Object.Destroy(go);
        }

        /// <summary>Sends a network message (OnServerInitialized, OnPlayerConnected, ...) to the scripts of every
        /// active GameObject.</summary>
        private static void BroadcastScripts(string message, object argument)
        {
            var objects = new List<GameObject>();
            var seen = new HashSet<GameObject>();
            foreach (MonoBehaviour script in EngineHooks.ActiveScripts())
            {
                GameObject go = script != null ? script.gameObject : null;
                if (go != null && seen.Add(go))
                    objects.Add(go);
            }
            foreach (GameObject go in objects)
            {
                if (go == null)
                    continue;
                if (ReferenceEquals(argument, NoArg))
                    EngineHooks.Send(go, message, null, false);
                else
                    EngineHooks.Send(go, message, argument, true);
            }
        }

        // ---- the server's side of joining ----

        private static void OnAccepted(int session, NetConnection connection)
        {
            lock (s_sync)
            {
                if (session != s_session || s_peerType != NetworkPeerType.Server)
                {
                    connection.Close();
                    return;
                }
                if (s_maxConnections <= 0 || s_clients.Count >= s_maxConnections)
                {
                    connection.SendNow(new NetMessage { kind = NetMessageKind.Refused, group = (int)NetworkConnectionError.TooManyConnectedPlayers });
                    connection.Close();
                    return;
                }
                connection.playerIndex = s_nextPlayer++;
                connection.SendNow(new NetMessage { kind = NetMessageKind.Welcome, target = connection.playerIndex });
                foreach (NetMessage m in s_buffer)
                    connection.Send(m);
                connection.Flush();
                s_clients.Add(connection);
                s_resendStates = true;
                var joiner = new NetworkPlayer(connection.playerIndex);
                Enqueue(session, () => BroadcastScripts("OnPlayerConnected", joiner));
                connection.StartReading(
                    packet => EnqueuePacket(session, packet, m => () => ServerReceive(connection, m)),
                    () => Enqueue(session, () => ClientGone(connection)));
            }
        }

        private static void ServerReceive(NetConnection from, NetMessage m)
        {
            m.sender = from.playerIndex;
            switch (m.kind)
            {
                case NetMessageKind.Rpc:
                    if (m.target != NetMessage.NoTarget)
                    {
                        if (m.target == s_playerIndex)
                            ExecuteRpc(m);
                        else
                            SendTo(m.target, m);
                    }
                    else if (m.mode == RPCMode.Server)
                    {
                        ExecuteRpc(m);
                    }
                    else
                    {
                        Transmit(m, IsBuffered(m.mode), from.playerIndex);
                        ExecuteRpc(m);
                    }
                    break;
                case NetMessageKind.Instantiate:
                    Transmit(m, true, from.playerIndex);
                    ExecuteInstantiate(m);
                    break;
                case NetMessageKind.Destroy:
                    ExecuteDestroy(m, from.playerIndex);
                    break;
                case NetMessageKind.State:
                    Transmit(m, false, from.playerIndex);
                    ApplyState(m);
                    break;
                case NetMessageKind.RemoveRpcs:
                    lock (s_sync)
                        s_buffer.RemoveAll(b => Matches(b, m));
                    break;
                case NetMessageKind.Bye:
                    ClientGone(from);
                    break;
            }
        }

        private static void ClientGone(NetConnection connection)
        {
            bool removed;
            lock (s_sync)
                removed = s_clients.Remove(connection);
            connection.Close();
            if (removed)
                BroadcastScripts("OnPlayerDisconnected", new NetworkPlayer(connection.playerIndex));
        }

        // ---- the client's side ----

        private static void ClientReceive(NetMessage m)
        {
            switch (m.kind)
            {
                case NetMessageKind.Rpc:
                    ExecuteRpc(m);
                    break;
                case NetMessageKind.Instantiate:
                    ExecuteInstantiate(m);
                    break;
                case NetMessageKind.Destroy:
                    ExecuteDestroy(m, -1);
                    break;
                case NetMessageKind.State:
                    ApplyState(m);
                    break;
                case NetMessageKind.Bye:
                    ClientLost(NetworkDisconnection.Disconnected);
                    break;
            }
        }

        private static void ClientLost(NetworkDisconnection reason)
        {
            if (s_peerType != NetworkPeerType.Client)
                return;
            CloseTransport(false);
            BroadcastScripts("OnDisconnectedFromServer", reason);
            EndSession();
        }

        // ---- running what arrived ----

        private static void ExecuteRpc(NetMessage m)
        {
            NetworkView view = FindView(m.viewID);
            if (view == null)
            {
                Debug.LogWarning("Could't invoke RPC function '" + m.name + "' because the networkView '" + m.viewID
                    + "' doesn't exist");
                return;
            }
            // The timestamp here is this peer's time when the call runs. Unity's
            // NetworkMessageInfo carries the time the sender sent the message. Calls run locally
            // through SendRPC likewise take the time of the call.
            var info = new NetworkMessageInfo(new NetworkPlayer(m.sender), time, view);
            RpcInvoker.Invoke(view, m.name, m.args, info);
        }

        private static void ExecuteInstantiate(NetMessage m)
        {
            Object prefab = m.prefab != null ? m.prefab : EngineHooks.FindPrefab(m.name);
            if (prefab == null)
            {
                Debug.LogError("Network.Instantiate: no prefab named '" + m.name + "'");
                return;
            }
            InstantiateWithIDs(prefab, m.position, m.rotation, m.viewIDs);
        }

        private static void ExecuteDestroy(NetMessage m, int exceptPlayer)
        {
            GameObject go = null;
            foreach (NetworkViewID id in m.viewIDs)
            {
                NetworkView view = FindView(id);
                if (view != null)
                {
                    go = view.gameObject;
                    break;
                }
            }
            if (go != null)
            {
                DestroyObject(go, s_peerType == NetworkPeerType.Server, exceptPlayer);
            }
            else if (s_peerType == NetworkPeerType.Server)
            {
                lock (s_sync)
                    s_buffer.RemoveAll(b => Array.Exists(m.viewIDs, id => Concerns(b, id)));
                Transmit(m, false, exceptPlayer);
            }
        }
    }
}
