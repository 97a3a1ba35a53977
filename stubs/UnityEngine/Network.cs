// Stand-in for the engine's scripting API (not the engine itself): the network types, carried over
// loopback TCP between programs on this machine (Network), and the client of the master server
// stand-in program in stubs/MasterServer (MasterServer).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace UnityEngine
{
    public enum RPCMode
    {
        Server,
        Others,
        OthersBuffered,
        All,
        AllBuffered
    }

    public enum NetworkConnectionError
    {
        NoError = 0,
        RSAPublicKeyMismatch = 21,
        InvalidPassword = 23,
        ConnectionFailed = 15,
        TooManyConnectedPlayers = 18,
        ConnectionBanned = 22,
        AlreadyConnectedToServer = 16,
        AlreadyConnectedToAnotherServer = -1,
        CreateSocketOrThreadFailure = -2,
        IncorrectParameters = -3,
        EmptyConnectTarget = -4,
        InternalDirectConnectFailed = -5,
        NATTargetNotConnected = 69,
        NATTargetConnectionLost = 71,
        NATPunchthroughFailed = 73
    }

    public enum ConnectionTesterStatus
    {
        Error = -2,
        Undetermined = -1,
        PrivateIPNoNATPunchthrough = 0,
        PrivateIPHasNATPunchThrough = 1,
        PublicIPIsConnectable = 2,
        PublicIPPortBlocked = 3,
        PublicIPNoServerStarted = 4
    }

    /// <summary>
    /// A peer of the network game.
    /// </summary>
    public struct NetworkPlayer
    {
        internal int index;
        internal string ip;
        internal int portNumber;

        internal NetworkPlayer(int index, string ip, int port)
        {
            this.index = index;
            this.ip = ip;
            this.portNumber = port;
        }

        public string ipAddress
        {
            get { return ip ?? "0.0.0.0"; }
        }

        public int port
        {
            get { return portNumber; }
        }

        public static bool operator ==(NetworkPlayer a, NetworkPlayer b)
        {
            return a.index == b.index;
        }

        public static bool operator !=(NetworkPlayer a, NetworkPlayer b)
        {
            return a.index != b.index;
        }

        public override bool Equals(object other)
        {
            return other is NetworkPlayer && ((NetworkPlayer)other).index == index;
        }

        public override int GetHashCode()
        {
            return index;
        }

        public override string ToString()
        {
            return index.ToString();
        }
    }

    /// <summary>
    /// The network name of a NetworkView, the same on every peer.
    /// </summary>
    public struct NetworkViewID
    {
        internal int id;

        internal NetworkViewID(int id)
        {
            this.id = id;
        }

        public static bool operator ==(NetworkViewID a, NetworkViewID b)
        {
            return a.id == b.id;
        }

        public static bool operator !=(NetworkViewID a, NetworkViewID b)
        {
            return a.id != b.id;
        }

        public override bool Equals(object other)
        {
            return other is NetworkViewID && ((NetworkViewID)other).id == id;
        }

        public override int GetHashCode()
        {
            return id;
        }

        public override string ToString()
        {
            return "ViewID " + id;
        }
    }

    /// <summary>
    /// Who sent the message being handled.
    /// </summary>
    public struct NetworkMessageInfo
    {
        public NetworkPlayer sender;
        public double timestamp;
        public NetworkView networkView;
    }

    /// <summary>
    /// Sends and receives an object's network messages.
    /// </summary>
    public class NetworkView : Behaviour
    {
        public int group;
        internal NetworkViewID id;

        public NetworkViewID viewID
        {
            get { return id; }
            set { id = value; }
        }

        public static NetworkView Find(NetworkViewID viewID)
        {
            return Network.FindView(viewID);
        }

        public void RPC(string name, RPCMode mode, params object[] args)
        {
            Network.SendRPC(this, name, mode, args);
        }

        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            Network.SendRPC(this, name, target, args);
        }
    }

    /// <summary>
    /// Why OnDisconnectedFromServer came.
    /// </summary>
    public enum NetworkDisconnection
    {
        LostConnection = 20,
        Disconnected = 19
    }

    /// <summary>
    /// The network session over loopback TCP, one peer per process. The server listens on
    /// 127.0.0.1, relays the clients' messages to each other and keeps the buffered ones for players
    /// who connect later. Sockets are read and messages handled in Poll, on the main thread.
    /// </summary>
    public static class Network
    {
        /// <summary>
        /// In this stub useNat only goes into the master server listing sent by Refresh and no NAT
        /// punchthrough happens, whereas Unity uses it to decide whether the server uses NAT
        /// punchthrough.
        /// </summary>
        public static bool useNat;
        public static bool isMessageQueueRunning = true;
        private static NetworkMessageInfo? currentInfo;

        // Message kinds; a message's target is a player's index or one of the To values.
        private const byte Joined = 0, Left = 1, Welcome = 2, Rpc = 3, Spawn = 4, DestroyOwned = 5;
        private const int ToServer = -1, ToOthers = -2, ToAll = -3;

        private static TcpListener listener;
        private static Link server;
        private static readonly List<Link> clients = new List<Link>();
        private static readonly List<Message> buffered = new List<Message>();
        private static readonly Queue<Message> inbox = new Queue<Message>();
        private static readonly List<Action> later = new List<Action>();
        private static readonly HashSet<int> sendingOff = new HashSet<int>();
        private static readonly HashSet<long> playerSendingOff = new HashSet<long>();
        private static readonly HashSet<long> receivingOff = new HashSet<long>();
        private static readonly Dictionary<GameObject, int> owners = new Dictionary<GameObject, int>();
        private static bool connected;
        private static int self = -1, selfPort, lastIndex, nextView;
        internal static int playerLimit, levelPrefix;

        /// <summary>
        /// One TCP connection and the bytes read from it that make no whole message yet.
        /// </summary>
        private class Link
        {
            public TcpClient client;
            public List<byte> data = new List<byte>();
            public int index;
            public int port;
            public bool closed;
        }

        private class Message
        {
            public byte kind;
            public int sender, senderPort, target, view, group = -1;
            public bool buffered;
            public string name = "";
            public object[] args = new object[0];
            public Link link;
        }

        public static bool isClient
        {
            get { return connected; }
        }

        public static bool isServer
        {
            get { return listener != null; }
        }

        public static NetworkPlayer player
        {
            get { return new NetworkPlayer(self, "127.0.0.1", selfPort); }
        }

        public static NetworkPlayer[] connections
        {
            get
            {
                List<NetworkPlayer> list = new List<NetworkPlayer>();
                foreach (Link link in connected ? new List<Link> { server } : clients)
                {
                    list.Add(new NetworkPlayer(link.index, "127.0.0.1", link.port));
                }
                return list.ToArray();
            }
        }

        /// <summary>
        /// This stub listens only on the loopback address, so only processes on this machine can
        /// connect, unlike Unity, whose server takes connections from other machines.
        /// </summary>
        public static NetworkConnectionError InitializeServer(int connections, int listenPort)
        {
            if (isServer || server != null)
            {
                return NetworkConnectionError.AlreadyConnectedToServer;
            }
            try
            {
                listener = new TcpListener(IPAddress.Loopback, listenPort);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
            }
            catch (SocketException)
            {
                listener = null;
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            self = 0;
            selfPort = listenPort;
            playerLimit = connections;
            later.Add(delegate { Engine.Broadcast("OnServerInitialized", new object[0]); });
            return NetworkConnectionError.NoError;
        }

        /// <summary>
        /// Connects to a server on this machine; OnConnectedToServer comes when the server has
        /// taken the player, OnFailedToConnect in the next frame when nobody listens there.
        /// </summary>
        public static NetworkConnectionError Connect(string ip, int remotePort)
        {
            if (isServer || server != null)
            {
                return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            }
            TcpClient client = MasterServer.Open(ip, remotePort);
            if (client == null)
            {
                Later("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
                return NetworkConnectionError.NoError;
            }
            server = new Link();
            server.client = client;
            server.port = remotePort;
            return NetworkConnectionError.NoError;
        }

        public static NetworkConnectionError Connect(string[] ips, int remotePort)
        {
            return Connect(ips.Length > 0 ? ips[0] : "", remotePort);
        }

        /// <summary>
        /// Closes the connections; this peer gets OnDisconnectedFromServer in the next frame.
        /// </summary>
        public static void Disconnect()
        {
            bool wasOnline = isServer || server != null;
            Close();
            if (wasOnline)
            {
                later.Add(delegate { Callback("OnDisconnectedFromServer", NetworkDisconnection.Disconnected); });
            }
        }

        /// <summary>
        /// Makes the object here and, buffered, on every other peer, its views numbered alike.
        /// </summary>
        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
        {
            Object clone = Object.Instantiate(prefab, position, rotation);
            if (!isServer && !connected)
            {
                return clone;
            }
            int first = (self + 1) * 1000000 + nextView;
            nextView += NumberViews(Root(clone), first, group);
            owners[Root(clone)] = self;
            Post(NewMessage(Spawn, ToOthers, true, first, group, Root(prefab).name, new object[] { position, rotation }));
            return clone;
        }

        /// <summary>
        /// On the server, drops the buffered messages of the group (clients keep no buffer).
        /// </summary>
        public static void RemoveRPCsInGroup(int group)
        {
            buffered.RemoveAll(delegate(Message m) { return m.group == group; });
        }

        public static void SetSendingEnabled(int group, bool enabled)
        {
            Switch(sendingOff, group, enabled);
        }

        public static void SetSendingEnabled(NetworkPlayer player, int group, bool enabled)
        {
            Switch(playerSendingOff, Key(player.index, group), enabled);
        }

        public static void SetReceivingEnabled(NetworkPlayer player, int group, bool enabled)
        {
            Switch(receivingOff, Key(player.index, group), enabled);
        }

        public static void SetLevelPrefix(int prefix)
        {
            levelPrefix = prefix;
        }

        /// <summary>
        /// Destroys the objects that the player made with Instantiate, here and on the others.
        /// </summary>
        public static void DestroyPlayerObjects(NetworkPlayer playerID)
        {
            Message m = NewMessage(DestroyOwned, ToOthers, false, 0, -1, "", new object[0]);
            m.sender = playerID.index;
            Deliver(m);
            Post(m);
        }

        public static ConnectionTesterStatus TestConnection()
        {
            return TestConnection(false);
        }

        /// <summary>
        /// This stub always returns PublicIPIsConnectable and ignores forceTest, while Unity runs a
        /// real test and returns Undetermined until that test has finished.
        /// </summary>
        public static ConnectionTesterStatus TestConnection(bool forceTest)
        {
            return ConnectionTesterStatus.PublicIPIsConnectable;
        }

        internal static NetworkView FindView(NetworkViewID viewID)
        {
            foreach (GameObject go in Engine.LiveObjects())
            {
                foreach (Component c in go.components)
                {
                    NetworkView view = c as NetworkView;
                    if (view != null && view.id == viewID)
                    {
                        return view;
                    }
                }
            }
            return null;
        }

        internal static void SendRPC(NetworkView view, string name, RPCMode mode, object[] args)
        {
            bool all = mode == RPCMode.All || mode == RPCMode.AllBuffered;
            if ((isServer && mode != RPCMode.Server) || connected)
            {
                int target = mode == RPCMode.Server ? ToServer : all ? ToAll : ToOthers;
                Post(NewMessage(Rpc, target, mode == RPCMode.AllBuffered || mode == RPCMode.OthersBuffered, view.id.id, view.group, name, args));
            }
            if (all || (mode == RPCMode.Server && isServer))
            {
                Engine.SendToObject(view.gameObject, name, args);
            }
        }

        internal static void SendRPC(NetworkView view, string name, NetworkPlayer target, object[] args)
        {
            if ((isServer || connected) && target.index == self)
            {
                Engine.SendToObject(view.gameObject, name, args);
            }
            else if (isServer || connected)
            {
                Post(NewMessage(Rpc, target.index, false, view.id.id, view.group, name, args));
            }
        }

        internal static NetworkMessageInfo CurrentMessageInfo(Component receiver)
        {
            NetworkMessageInfo info = currentInfo.HasValue ? currentInfo.Value : new NetworkMessageInfo();
            if (!currentInfo.HasValue)
            {
                info.sender = player;
                info.timestamp = Time.realtimeSinceStartup;
            }
            info.networkView = (NetworkView)receiver.GetComponent(typeof(NetworkView));
            return info;
        }

        /// <summary>
        /// Gives the views of a scene just built their IDs in creation order, the same on every
        /// peer that builds the scene.
        /// </summary>
        internal static void AssignSceneViews(int level, List<GameObject> built)
        {
            int next = (level + 1) * 1000;
            foreach (GameObject go in built)
            {
                foreach (Component c in go.components)
                {
                    NetworkView view = c as NetworkView;
                    if (view != null)
                    {
                        view.id = new NetworkViewID(++next);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the callbacks due, takes new players, reads the sockets and handles the messages
        /// in the order they came, while the message queue runs.
        /// </summary>
        internal static void Poll()
        {
            List<Action> due = new List<Action>(later);
            later.Clear();
            foreach (Action action in due)
            {
                action();
            }
            while (listener != null && listener.Pending())
            {
                Link link = new Link();
                link.client = listener.AcceptTcpClient();
                link.client.NoDelay = true;
                link.index = ++lastIndex;
                link.port = ((IPEndPoint)link.client.Client.RemoteEndPoint).Port;
                clients.Add(link);
                Message joined = new Message();
                joined.kind = Joined;
                joined.link = link;
                inbox.Enqueue(joined);
            }
            foreach (Link link in server != null ? new List<Link> { server } : new List<Link>(clients))
            {
                Read(link);
            }
            while (isMessageQueueRunning && inbox.Count > 0)
            {
                Handle(inbox.Dequeue());
            }
        }

        internal static void Forget(GameObject go)
        {
            owners.Remove(go);
        }

        internal static void Reset()
        {
            Close();
            later.Clear();
            isMessageQueueRunning = true;
            currentInfo = null;
            MasterServer.Reset();
        }

        private static void Close()
        {
            foreach (Link link in server != null ? new List<Link> { server } : clients)
            {
                link.client.Close();
            }
            if (listener != null)
            {
                listener.Stop();
            }
            MasterServer.UnregisterHost();
            listener = null;
            server = null;
            connected = false;
            self = -1;
            selfPort = lastIndex = nextView = 0;
            clients.Clear();
            buffered.Clear();
            inbox.Clear();
            sendingOff.Clear();
            playerSendingOff.Clear();
            receivingOff.Clear();
            owners.Clear();
        }

        private static void Handle(Message m)
        {
            Link link = m.link;
            switch (m.kind)
            {
                case Joined:
                    Message welcome = NewMessage(Welcome, link.index, false, 0, -1, "", new object[0]);
                    welcome.sender = link.index;
                    welcome.senderPort = link.port;
                    Send(link, welcome);
                    foreach (Message kept in buffered)
                    {
                        Send(link, kept);
                    }
                    MasterServer.Refresh();
                    Callback("OnPlayerConnected", new NetworkPlayer(link.index, "127.0.0.1", link.port));
                    return;
                case Left:
                    if (link == server)
                    {
                        Close();
                        Callback("OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
                    }
                    else if (clients.Remove(link))
                    {
                        MasterServer.Refresh();
                        Callback("OnPlayerDisconnected", new NetworkPlayer(link.index, "127.0.0.1", link.port));
                    }
                    return;
                case Welcome:
                    connected = true;
                    self = m.sender;
                    selfPort = m.senderPort;
                    server.index = 0;
                    Engine.Broadcast("OnConnectedToServer", new object[0]);
                    return;
            }
            if (receivingOff.Contains(Key(link.index, m.group)))
            {
                return;
            }
            if (isServer)
            {
                if (m.buffered)
                {
                    buffered.Add(m);
                }
                Relay(m);
                if (m.target > 0)
                {
                    return;
                }
            }
            Deliver(m);
        }

        /// <summary>
        /// Runs a message here: an RPC on the view's scripts with its sender as the message info,
        /// a spawn, or the destruction of a player's objects.
        /// </summary>
        private static void Deliver(Message m)
        {
            if (m.kind == Spawn)
            {
                GameObject prefab = Engine.FindPrefab(m.name);
                if (prefab == null)
                {
                    Debug.LogWarning("Network.Instantiate: no prefab named " + m.name);
                    return;
                }
                GameObject clone = Root(Object.Instantiate(prefab, (Vector3)m.args[0], (Quaternion)m.args[1]));
                NumberViews(clone, m.view, m.group);
                owners[clone] = m.sender;
                return;
            }
            if (m.kind == DestroyOwned)
            {
                foreach (KeyValuePair<GameObject, int> owned in new List<KeyValuePair<GameObject, int>>(owners))
                {
                    if (owned.Value == m.sender)
                    {
                        Object.Destroy(owned.Key);
                    }
                }
                buffered.RemoveAll(delegate(Message kept) { return kept.kind == Spawn && kept.sender == m.sender; });
                return;
            }
            NetworkView view = FindView(new NetworkViewID(m.view));
            if (view == null)
            {
                Debug.LogWarning(string.Format("RPC {0}: no view with ID {1}", m.name, m.view));
                return;
            }
            NetworkMessageInfo info = new NetworkMessageInfo();
            info.sender = new NetworkPlayer(m.sender, "127.0.0.1", m.senderPort);
            // The timestamp here is the local receive time from Time.realtimeSinceStartup, unlike
            // Unity, where it is the network time at which the sender sent the message.
            info.timestamp = Time.realtimeSinceStartup;
            currentInfo = info;
            try
            {
                if (!Engine.SendToObject(view.gameObject, m.name, m.args))
                {
                    Debug.LogWarning(string.Format("RPC {0}: no such method on {1}", m.name, view.gameObject.name));
                }
            }
            finally
            {
                currentInfo = null;
            }
        }

        /// <summary>
        /// Sends a message of this peer: a client to the server, the server on to its targets. The
        /// server keeps a buffered message even while its group's sending is off.
        /// </summary>
        private static void Post(Message m)
        {
            if (isServer && m.buffered)
            {
                buffered.Add(m);
            }
            if (sendingOff.Contains(m.group))
            {
                return;
            }
            if (isServer)
            {
                Relay(m);
            }
            else if (server != null)
            {
                Send(server, m);
            }
        }

        /// <summary>
        /// The server passes a message on to the clients it is for, never back to its sender.
        /// </summary>
        private static void Relay(Message m)
        {
            foreach (Link link in new List<Link>(clients))
            {
                if (link.index != m.sender && (m.target < 0 ? m.target != ToServer : m.target == link.index))
                {
                    Send(link, m);
                }
            }
        }

        private static Message NewMessage(byte kind, int target, bool buffered, int view, int group, string name, object[] args)
        {
            Message m = new Message();
            m.kind = kind;
            m.sender = self;
            m.senderPort = selfPort;
            m.target = target;
            m.buffered = buffered;
            m.view = view;
            m.group = group;
            m.name = name;
            m.args = args;
            return m;
        }

        private static void Send(Link link, Message m)
        {
            if (link.closed || playerSendingOff.Contains(Key(link.index, m.group)))
            {
                return;
            }
            MemoryStream payload = new MemoryStream();
            BinaryWriter w = new BinaryWriter(payload);
            w.Write(0);
            w.Write(m.kind);
            w.Write(m.sender);
            w.Write(m.senderPort);
            w.Write(m.target);
            w.Write(m.view);
            w.Write(m.group);
            w.Write(m.buffered);
            w.Write(m.name);
            w.Write(m.args.Length);
            foreach (object arg in m.args)
            {
                WriteArg(w, arg);
            }
            w.Flush();
            byte[] bytes = payload.ToArray();
            BitConverter.GetBytes(bytes.Length - 4).CopyTo(bytes, 0);
            try
            {
                link.client.GetStream().Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                if (!IsConnectionError(e))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Takes what the socket has into whole messages; a closed socket becomes a Left message.
        /// </summary>
        private static void Read(Link link)
        {
            if (link.closed)
            {
                return;
            }
            try
            {
                Socket socket = link.client.Client;
                if (socket.Available == 0)
                {
                    if (socket.Poll(0, SelectMode.SelectRead))
                    {
                        throw new IOException("closed");
                    }
                    return;
                }
                byte[] chunk = new byte[socket.Available];
                int read = link.client.GetStream().Read(chunk, 0, chunk.Length);
                for (int i = 0; i < read; i++)
                {
                    link.data.Add(chunk[i]);
                }
            }
            catch (Exception e)
            {
                if (!IsConnectionError(e))
                {
                    throw;
                }
                link.closed = true;
                link.client.Close();
                Message left = new Message();
                left.kind = Left;
                left.link = link;
                inbox.Enqueue(left);
                return;
            }
            while (link.data.Count >= 4)
            {
                int length = BitConverter.ToInt32(link.data.GetRange(0, 4).ToArray(), 0);
                if (link.data.Count < 4 + length)
                {
                    break;
                }
                BinaryReader r = new BinaryReader(new MemoryStream(link.data.GetRange(4, length).ToArray()));
                link.data.RemoveRange(0, 4 + length);
                Message m = new Message();
                m.link = link;
                m.kind = r.ReadByte();
                m.sender = r.ReadInt32();
                m.senderPort = r.ReadInt32();
                m.target = r.ReadInt32();
                m.view = r.ReadInt32();
                m.group = r.ReadInt32();
                m.buffered = r.ReadBoolean();
                m.name = r.ReadString();
                m.args = new object[r.ReadInt32()];
                for (int i = 0; i < m.args.Length; i++)
                {
                    m.args[i] = ReadArg(r);
                }
                inbox.Enqueue(m);
            }
        }

        /// <summary>
        /// What a socket throws when its connection is gone; any other exception is a fault.
        /// </summary>
        private static bool IsConnectionError(Exception e)
        {
            return e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidOperationException;
        }

        private static void WriteArg(BinaryWriter w, object arg)
        {
            if (arg is string)
            {
                w.Write((byte)'s');
                w.Write((string)arg);
            }
            else if (arg is int)
            {
                w.Write((byte)'i');
                w.Write((int)arg);
            }
            else if (arg is float)
            {
                w.Write((byte)'f');
                w.Write((float)arg);
            }
            else if (arg is bool)
            {
                w.Write((byte)'b');
                w.Write((bool)arg);
            }
            else if (arg is Vector3)
            {
                Vector3 v = (Vector3)arg;
                w.Write((byte)'v');
                w.Write(v.x);
                w.Write(v.y);
                w.Write(v.z);
            }
            else if (arg is Quaternion)
            {
                Quaternion q = (Quaternion)arg;
                w.Write((byte)'q');
                w.Write(q.x);
                w.Write(q.y);
                w.Write(q.z);
                w.Write(q.w);
            }
            else if (arg is NetworkViewID)
            {
                w.Write((byte)'n');
                w.Write(((NetworkViewID)arg).id);
            }
            else
            {
                // A NetworkPlayer argument ends up here and throws in this stub, while Unity's
                // RPCs can send NetworkPlayer values.
                throw new ArgumentException("An RPC cannot send a " + (arg == null ? "null" : arg.GetType().Name));
            }
        }

        private static object ReadArg(BinaryReader r)
        {
            switch ((char)r.ReadByte())
            {
                case 's':
                    return r.ReadString();
                case 'i':
                    return r.ReadInt32();
                case 'f':
                    return r.ReadSingle();
                case 'b':
                    return r.ReadBoolean();
                case 'v':
                    return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case 'q':
                    return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                default:
                    return new NetworkViewID(r.ReadInt32());
            }
        }

        /// <summary>
        /// Sends a callback to the scripts that take its argument and to those that leave it out.
        /// </summary>
        private static void Callback(string name, object arg)
        {
            Engine.Broadcast(name, new object[] { arg });
            Engine.Broadcast(name, new object[0]);
        }

        private static GameObject Root(Object obj)
        {
            return obj is GameObject ? (GameObject)obj : ((Component)obj).gameObject;
        }

        /// <summary>
        /// Numbers the views of an object tree from first on, in the tree's order; returns how many.
        /// </summary>
        private static int NumberViews(GameObject go, int first, int group)
        {
            int count = 0;
            foreach (Component c in go.components)
            {
                NetworkView view = c as NetworkView;
                if (view != null)
                {
                    view.id = new NetworkViewID(first + count++);
                    view.group = group;
                }
            }
            foreach (Transform child in go.transform)
            {
                count += NumberViews(child.gameObject, first + count, group);
            }
            return count;
        }

        private static void Switch<T>(HashSet<T> off, T key, bool enabled)
        {
            if (enabled)
            {
                off.Remove(key);
            }
            else
            {
                off.Add(key);
            }
        }

        private static long Key(int player, int group)
        {
            return ((long)player << 32) | (uint)group;
        }

        internal static void Later(string callback, object arg)
        {
            later.Add(delegate { Engine.Broadcast(callback, new object[] { arg }); });
        }
    }

    /// <summary>
    /// A host that the master server lists.
    /// </summary>
    public class HostData
    {
        public bool useNat;
        public string gameName;
        public int connectedPlayers;
        public int playerLimit;
        public string[] ip;
        public int port;
        public string comment;
    }

    /// <summary>
    /// The master server that lists the game's hosts: the stand-in program in stubs/MasterServer,
    /// on this machine. A registered host stays listed while its connection to it lives.
    /// </summary>
    public static class MasterServer
    {
        public static string ipAddress = "127.0.0.1";
        public static int port = 23466;
        private static TcpClient registration;
        private static string registered;
        private static HostData[] hosts = new HostData[0];

        /// <summary>
        /// Unity reports the outcome of a registration with OnMasterServerEvent, but this stub
        /// sends no OnMasterServerEvent for it.
        /// </summary>
        public static void RegisterHost(string gameTypeName, string gameName, string comment)
        {
            registered = string.Join("\t", new string[] { gameTypeName, gameName, comment });
            if (registration == null)
            {
                registration = Open(ipAddress, port);
            }
            Refresh();
        }

        public static void UnregisterHost()
        {
            if (registration != null)
            {
                registration.Close();
            }
            registration = null;
            registered = null;
        }

        /// <summary>
        /// Asks for the hosts of the game type; PollHostList has them when the master server
        /// answered, OnFailedToConnectToMasterServer comes in the next frame when it did not.
        /// </summary>
        public static void RequestHostList(string gameTypeName)
        {
            // This stub blocks while it reads the list, with a two-second receive timeout, and on
            // success fills the list before returning; Unity asks asynchronously and announces the
            // list with OnMasterServerEvent and HostListReceived, which this stub never sends.
            TcpClient client = Open(ipAddress, port);
            if (client == null)
            {
                return;
            }
            List<HostData> list = new List<HostData>();
            try
            {
                client.ReceiveTimeout = 2000;
                StreamReader reader = new StreamReader(client.GetStream());
                Write(client, "LIST\t" + gameTypeName);
                string line;
                while ((line = reader.ReadLine()) != null && line != "END")
                {
                    string[] f = line.Split('\t');
                    HostData host = new HostData();
                    host.gameName = f[1];
                    host.comment = f[2];
                    // Every listed host gets the loopback address here, unlike Unity, which
                    // reports the host's own addresses.
                    host.ip = new string[] { "127.0.0.1" };
                    host.port = int.Parse(f[3]);
                    host.connectedPlayers = int.Parse(f[4]);
                    host.playerLimit = int.Parse(f[5]);
                    host.useNat = f[6] == "True";
                    list.Add(host);
                }
                hosts = list.ToArray();
            }
            catch (IOException)
            {
                Network.Later("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed);
            }
            finally
            {
                client.Close();
            }
        }

        public static HostData[] PollHostList()
        {
            return hosts;
        }

        public static void ClearHostList()
        {
            hosts = new HostData[0];
        }

        /// <summary>
        /// Sends the registered host again, with the server's port and its players now.
        /// </summary>
        internal static void Refresh()
        {
            if (registration != null && registered != null)
            {
                Write(registration, string.Format("REGISTER\t{0}\t{1}\t{2}\t{3}\t{4}", registered, Network.player.port, Network.connections.Length + 1, Network.playerLimit, Network.useNat));
            }
        }

        internal static void Reset()
        {
            UnregisterHost();
            hosts = new HostData[0];
        }

        /// <summary>
        /// Connects to a port of this machine; for any other address, or when nobody listens, it
        /// is null and OnFailedToConnectToMasterServer comes in the next frame for the master server.
        /// </summary>
        internal static TcpClient Open(string ip, int remotePort)
        {
            if (ip == "127.0.0.1" || ip == "localhost")
            {
                TcpClient client = new TcpClient();
                try
                {
                    client.Connect(IPAddress.Loopback, remotePort);
                    client.NoDelay = true;
                    return client;
                }
                catch (SocketException)
                {
                    client.Close();
                }
            }
            if (remotePort == port)
            {
                Network.Later("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed);
            }
            return null;
        }

        private static void Write(TcpClient client, string line)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
            try
            {
                client.GetStream().Write(bytes, 0, bytes.Length);
            }
            catch (IOException)
            {
            }
        }
    }
}
