// Stand-in for the engine's scripting API (not the engine itself): the network types. Not yet
// connected: isClient and isServer are false, and an RPC whose mode includes this peer runs here.
using System;
using System.Collections.Generic;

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

        public static NetworkViewID unassigned
        {
            get { return new NetworkViewID(0); }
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
        public Component observed;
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
    /// The network session.
    /// </summary>
    public static class Network
    {
        public static bool useNat;
        public static bool isMessageQueueRunning = true;
        private static NetworkMessageInfo? currentInfo;

        public static bool isClient
        {
            get { return false; }
        }

        public static bool isServer
        {
            get { return false; }
        }

        public static NetworkPlayer player
        {
            get { return new NetworkPlayer(-1, "127.0.0.1", 0); }
        }

        public static NetworkPlayer[] connections
        {
            get { return new NetworkPlayer[0]; }
        }

        public static NetworkConnectionError InitializeServer(int connections, int listenPort)
        {
            return NetworkConnectionError.CreateSocketOrThreadFailure;
        }

        public static NetworkConnectionError Connect(string ip, int remotePort)
        {
            return NetworkConnectionError.ConnectionFailed;
        }

        public static NetworkConnectionError Connect(string[] ips, int remotePort)
        {
            return Connect(ips.Length > 0 ? ips[0] : "", remotePort);
        }

        public static void Disconnect()
        {
        }

        public static void Disconnect(int timeout)
        {
            Disconnect();
        }

        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
        {
            return Object.Instantiate(prefab, position, rotation);
        }

        public static void RemoveRPCsInGroup(int group)
        {
        }

        public static void SetSendingEnabled(int group, bool enabled)
        {
        }

        public static void SetSendingEnabled(NetworkPlayer player, int group, bool enabled)
        {
        }

        public static void SetReceivingEnabled(NetworkPlayer player, int group, bool enabled)
        {
        }

        public static void SetLevelPrefix(int prefix)
        {
        }

        public static void DestroyPlayerObjects(NetworkPlayer playerID)
        {
        }

        public static ConnectionTesterStatus TestConnection()
        {
            return TestConnection(false);
        }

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
            if (mode == RPCMode.All || mode == RPCMode.AllBuffered)
            {
                Engine.SendToObject(view.gameObject, name, args, true);
            }
        }

        internal static void SendRPC(NetworkView view, string name, NetworkPlayer target, object[] args)
        {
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

        internal static void Poll()
        {
        }

        internal static void Forget(GameObject go)
        {
        }

        internal static void Reset()
        {
            isMessageQueueRunning = true;
            currentInfo = null;
        }
    }

    /// <summary>
    /// A host that the master server lists.
    /// </summary>
    public class HostData
    {
        public bool useNat;
        public string gameType;
        public string gameName;
        public int connectedPlayers;
        public int playerLimit;
        public string[] ip;
        public int port;
        public bool passwordProtected;
        public string comment;
    }

    /// <summary>
    /// The master server that lists the game's hosts.
    /// </summary>
    public static class MasterServer
    {
        public static string ipAddress = "127.0.0.1";
        public static int port = 23466;

        public static void RegisterHost(string gameTypeName, string gameName, string comment)
        {
        }

        public static void UnregisterHost()
        {
        }

        public static void RequestHostList(string gameTypeName)
        {
        }

        public static HostData[] PollHostList()
        {
            return new HostData[0];
        }

        public static void ClearHostList()
        {
        }
    }
}
