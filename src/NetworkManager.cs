/*
 * Decides whether this process may host a game, starts and registers a server with the master
 * server, and keeps the player roster in step across peers through RPCs. Awake keeps a single
 * surviving instance. For a standalone server it starts a coroutine that repeats TestNAT once per
 * second until canBeServer is true, then calls StartServer. A connecting client broadcasts
 * RPCRegisterUser, and the server answers each new connection by replaying every other registered
 * player, their stats and the team layout to that connection alone. mapIDsPlayers is keyed by
 * unique ID on every peer, while networkPlayerData is filled only on the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent (typeof(NetworkView))]
public class NetworkManager : MonoBehaviour
{
    public MainConfig mainConfiguration;

    /// <summary>
    /// Network view group of the manager itself; once a standalone server has no players left,
    /// OnPlayerDisconnected removes the RPCs buffered in this group.
    /// </summary>
    public const int NV_GROUP_MANAGER = 0;
    public float positionUpdateDelaySeconds = 0.3f;

    /// <summary>
    /// Awake forces this to false in a web player; because the assignment ANDs with the negated
    /// platform check, a false setting stays false.
    /// </summary>
    public bool isActiveServerBuild = false;
    /// <summary>
    /// Awake copies this into GameData. When true, it also forces multiplayer and starts the
    /// automatic server startup.
    /// </summary>
    public bool isStandaloneServer = false;
    /// <summary>
    /// Decides whether the main camera and the configuration screen stay active on a standalone
    /// server.
    /// </summary>
    public bool isStandaloneServerWithCamera = false;
    public bool isStandaloneServerWithTestMode;

    /// <summary>
    /// Network view groups for lobby, chat and level traffic. When a standalone server empties,
    /// buffered RPCs are removed from the lobby and chat groups, and PowerUp takes the level group
    /// for its own view.
    /// </summary>
    private int currentLobbyGroup = 1;
    private int currentChatGroup = 2;
    private int currentLevelGroup = 10;

    /// <summary>
    /// The host registers under this game type and GetHostList requests it, so both sides must use
    /// the same string to find each other.
    /// </summary>
    public String mpGameTypeName = "RenraVelUMTRON_MP";
    public String mpGameName = "TheOnlyGame-JoinIn!!!";
    public String mpGameComment = "V0.8";

    /// <summary>
    /// Picks between the two outcomes of TestNAT's blocked-port/punchthrough case; ProbePublicIP
    /// resets it to false, which selects the branch that allows hosting.
    /// </summary>
    private bool doneProbingPublicIP = false;
    /// <summary>
    /// Real-time stamp written by GetHostList and read by IsPollingTimedOut.
    /// </summary>
    private float requestingHostListStartTime = 0;

    /// <summary>
    /// Only TestNAT writes this, and only to true, when the test reports that NAT punchthrough is
    /// impossible.
    /// </summary>
    private bool filterNATHosts = false;
    private bool doServerCheck = false;
    /// <summary>
    /// Result of the latest TestNAT; StartupStandaloneServer keeps looping until it becomes true.
    /// </summary>
    private bool canBeServer = false;
    private bool netWorkCreator = false;

    /// <summary>
    /// Passed to Network.InitializeServer and quoted in TestNAT's blocked-port message.
    /// </summary>
    public int serverPort = 25002;
    private int lastLevelPrefix = 0;

    /// <summary>
    /// Keyed by unique ID on every peer; registering the same ID again overwrites the earlier
    /// entry.
    /// </summary>
    private Dictionary<String, PlayerData> mapIDsPlayers = new Dictionary<String, PlayerData>(20);
    private List<NetworkPlayer> networkPlayers = new List<NetworkPlayer>(20);
    /// <summary>
    /// The server fills this together with networkPlayers in RPCRegisterUser. OnPlayerConnected
    /// looks up each other connection with the indexer, which throws KeyNotFoundException when a
    /// key is missing.
    /// </summary>
    private Dictionary<NetworkPlayer, PlayerData> networkPlayerData = new Dictionary<NetworkPlayer, PlayerData>(20);

    /// <summary>
    /// Set when a host-list request goes out and cleared once connected to a server.
    /// </summary>
    private bool requestingHostList;

    private static readonly JCsLogger log = new JCsLogger(typeof(NetworkManager));
    /// <summary>
    /// Set by the first Awake; any later copy destroys its own game object instead.
    /// </summary>
    private static NetworkManager instance = null;

    #region Properties
    public int CurrentLobbyGroup
    {
        get
        {
            return currentLobbyGroup;
        }
    }

    public int CurrentChatGroup
    {
        get
        {
            return currentChatGroup;
        }
    }

    public int CurrentLevelGroup
    {
        get
        {
            return currentLevelGroup;
        }
    }

    public bool FilterNATHosts
    {
        get
        {
            return filterNATHosts;
        }
    }

    public bool DoServerCheck
    {
        get
        {
            return doServerCheck;
        }
        set
        {
            doServerCheck = value;
        }
    }

    public bool CanBeServer
    {
        get
        {
            return canBeServer;
        }
    }


    public bool NetWorkCreator
    {
        get
        {
            return netWorkCreator;
        }
    }


    public int LastLevelPrefix
    {
        get
        {
            return lastLevelPrefix;
        }
        set
        {
            lastLevelPrefix = value;
        }
    }


    public bool RequestingHostList
    {
        get
        {
            return requestingHostList;
        }
        set
        {
            requestingHostList = value;
        }
    }

    /// <summary>
    /// Uses real time, unaffected by time scale, and turns true more than 5 seconds after
    /// GetHostList stamped the start. Before any request the stamp is 0, so it counts from startup.
    /// </summary>
    public bool IsPollingTimedOut
    {
        get
        {
            return Time.realtimeSinceStartup - requestingHostListStartTime > 5.0F;
        }
    }


    public static NetworkManager Instance
    {
        get
        {
            return instance;
        }
    }

    #endregion

    void Awake()
    {
        // Set before the duplicate check, so even a copy that is about to be destroyed sets it.
        MasterServer.port = 23457;

        log.DebugFormat("{0}.Awake()", gameObject.name);

        // Destroys the whole game object of the second manager, so only the first one survives
        // DontDestroyOnLoad.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;

            // Dont destroy this object
            DontDestroyOnLoad(gameObject);

            // Set the network view group
            networkView.group = NV_GROUP_MANAGER;
            

            bool isWebPlayer = Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer;
            // Cannot run server build in the web player
            isActiveServerBuild &= ! isWebPlayer;

            // The flag is published through GameData before the coroutine starts; from then on
            // Update keeps the application running in the background.
            GameData.Instance.IsStandaloneServer = isStandaloneServer;
            if(GameData.Instance.IsStandaloneServer)
            {
                mainConfiguration.selectedGameType = MainConfig.GameType.Multiplayer;
                mainConfiguration.cameraMain.active = isStandaloneServerWithCamera;
                mainConfiguration.isConfigurationScreen = isStandaloneServerWithCamera;

                StartCoroutine(StartupStandaloneServer());
            }
        }

        log.DebugFormat("{0}.Awake() finished", gameObject.name);
    }

    /// <summary>
    /// Network.TestConnection can report Undetermined while its test is still running, so the
    /// coroutine retries once per second and logs each result. Only outcomes that set canBeServer
    /// end the loop.
    /// </summary>
    public IEnumerator StartupStandaloneServer()
    {
        log.Info("Starting up standalone server");

        // Test the connection until we can startup the server automatically
        while (!canBeServer)
        {
            log.Info(TestNAT());
            yield return new WaitForSeconds(1);
        }

        StartServer();
        MasterServer.RegisterHost(mpGameTypeName, mpGameName, mpGameComment);
    }

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// Recomputed every frame from Unity's connection state. Run-in-background is switched on here
    /// but never switched back off.
    /// </summary>
    void Update()
    {
        GameData.Instance.IsNetworkActive = Network.isClient || Network.isServer;

        if(GameData.Instance.IsNetworkActive || GameData.Instance.IsStandaloneServer)
        {
            Application.runInBackground = true;
        }
    }

    #region Player handling
    /// <summary>
    /// Throws KeyNotFoundException for an unregistered connection; on clients this map stays empty.
    /// </summary>
    public PlayerData GetPlayer(NetworkPlayer networkPlayer)
    {
        return networkPlayerData[networkPlayer];
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unknown ID, so RPCUpdatePlayerStats and
    /// RPCOnPlayerDisconnected depend on the registration arriving first.
    /// </summary>
    public PlayerData GetPlayer(String playerID)
    {
        return mapIDsPlayers[playerID];
    }


    /// <summary>
    /// Returns a fresh snapshot list, so callers can iterate it while RPCs change the dictionary.
    /// </summary>
    public List<PlayerData> Players
    {
        get
        {
            return new List<PlayerData>(mapIDsPlayers.Values);
        }
    }


    public int PlayerCount
    {
        get
        {
            return mapIDsPlayers.Count;
        }
    }
    #endregion

    #region Network discovery
    /// <summary>
    /// Only resets the flag. The next TestNAT that sees PublicIPPortBlocked or
    /// PrivateIPHasNATPunchThrough will then allow hosting.
    /// </summary>
    public void ProbePublicIP()
    {
        doneProbingPublicIP = false;
    }

    /// <summary>
    /// Runs one connection test and sets canBeServer, Network.useNat and filterNATHosts from its
    /// status; the returned text is for logging only. Example: PublicIPIsConnectable sets useNat to
    /// false and canBeServer to true.
    /// </summary>
    public String TestNAT()
    {
        ConnectionTesterStatus connectionTestResult = Network.TestConnection();
        // Returned unchanged for statuses that no case handles; those statuses also leave every
        // flag as it was.
        String testMessage = "ERROR in TestNAT()!";

        switch (connectionTestResult)
        {
        case ConnectionTesterStatus.Error:
            // Problem determining NAT capabilities
            testMessage = "Problem determining NAT capabilities";
            // We cannot start the server automatically
            canBeServer = false;
            break;

        case ConnectionTesterStatus.Undetermined:
            // NAT capabilities undetermined
            testMessage = "Undetermined NAT capabilities";
            // We cannot start the server automatically
            canBeServer = false;
            break;

        case ConnectionTesterStatus.PrivateIPNoNATPunchthrough:
            // Cannot do NAT punchthrough
            testMessage = "Cannot do NAT punchthrough, filtering NAT enabled hosts for client connections, impossible to run a server.";
            // Enable the NAT host filtering on clients
            filterNATHosts = true;
            // Disable NAT functions
            Network.useNat = false;

            // We cannot start the server automatically
            canBeServer = false;
            break;

        case ConnectionTesterStatus.PublicIPPortBlocked:
        case ConnectionTesterStatus.PrivateIPHasNATPunchThrough:
            // Both statuses turn NAT on either way. The probing flag alone decides whether hosting
            // is allowed.
            if (doneProbingPublicIP)
            {
                testMessage = String.Format("Non-connectable public IP address (port {0} blocked), NAT punchthrough can circumvent the firewall.", serverPort);
                // We cannot start the server automatically
                canBeServer = false;
            }
            else
            {
                testMessage = "NAT punchthrough capable. Enabling NAT punchthrough functionality.";
                // We can start the server automatically
                canBeServer = true;
            }
            // Enable NAT functionality
            Network.useNat = true;
            break;

        case ConnectionTesterStatus.PublicIPIsConnectable:
            // Directly connectable public IP address.
            testMessage = "Directly connectable public IP address.";
            Network.useNat = false;
            // We can start the server automatically
            canBeServer = true;
            break;

        // Counted as hostable because reachability cannot be checked until a server is listening.
        case ConnectionTesterStatus.PublicIPNoServerStarted:
            // Public IP address but server not initialized, it must be started to check server accessibility. Restart connection test when ready.
            testMessage = "Public IP address but server not initialized, it must be started to check server accessibility.";
            Network.useNat = false;

            // We can start the server automatically
            canBeServer = true;
            break;

        default:
            break;
        }

        return testMessage;
    }
    #endregion

    #region Network Setup

    /// <summary>
    /// Accepts up to 20 connections on serverPort and registers under the three game strings.
    /// OnServerInitialized follows asynchronously and adds the host's own player.
    /// </summary>
    public void StartServer()
    {
        log.InfoFormat("Starting server with {0} connections on port {1}", 20, serverPort);
        Network.InitializeServer(20, serverPort);
        log.InfoFormat("Registering as '{0}'/'{1}'/'{2}'", mpGameTypeName, mpGameName, mpGameComment);
        MasterServer.RegisterHost(mpGameTypeName, mpGameName, mpGameComment);

        doServerCheck = false;

        log.Info("StartServer is finished");
    }
    #endregion

    #region Master server callbacks
    /// <summary>
    /// Clears the cached list so stale hosts don't mix into the reply, then stamps the start time
    /// used by IsPollingTimedOut. The reply arrives later from the master server, not inside this
    /// coroutine.
    /// </summary>
    public IEnumerator GetHostList()
    {
        MasterServer.ClearHostList();
        MasterServer.RequestHostList(mpGameTypeName);

        requestingHostList = true;
        requestingHostListStartTime = Time.realtimeSinceStartup;

        yield return new WaitForEndOfFrame();
    }
    #endregion

    #region Network callbacks
    void OnFailedToConnectToMasterServer(NetworkConnectionError info)
    {
        log.ErrorFormat("Could not connect to master server: {0}", info);
    }

    void OnFailedToConnect(NetworkConnectionError info)
    {
        log.ErrorFormat("Could not connect to server: {0}", info);
    }

    /// <summary>
    /// Runs on the host once it is listening. The host never receives OnPlayerConnected for itself,
    /// so it registers its own connection here.
    /// </summary>
    void OnServerInitialized()
    {
        log.Info("Successfully started up server - now listing for connections...");
        RenraVelNetwork.Instance.AddPlayer(Network.player);
    }

    void OnConnectedToServer()
    {
        log.Info("Successfully connected to game server");

        requestingHostList = false;

        PlayerData playerSelfData = GameData.Instance.PlayerSelfData;

        SimpleChat.Instance.SendNetworkMessage(playerSelfData.PlayerName, "connected");

        // RPCMode.All includes this peer, so the local roster gets the entry too. isNew true lets
        // the other peers play the login sound.
        networkView.RPC("RPCRegisterUser", RPCMode.All, playerSelfData.UniqueID, playerSelfData.PlayerName, playerSelfData.WallColor.r, playerSelfData.WallColor.g, playerSelfData.WallColor.b, true);
    }

    /// <summary>
    /// info.sender is the connection that sent the RPC. Only on the server is that the joining
    /// client, which is why only the server stores the connection-to-player link.
    /// </summary>
    [RPC]
    public void RPCRegisterUser(String playerID, String playerName, float r, float g, float b, bool isNew, NetworkMessageInfo info)
    {
        Color wallColor = new Color(r, g, b);
        PlayerData playerData = new PlayerData(playerID, playerName, wallColor);
        NetworkPlayer networkPlayer = info.sender;

        log.DebugFormat("Trying to register user: {0} {1}:{2}", playerName, networkPlayer.ipAddress, networkPlayer.port);

        // Appends with no duplicate check, while the ID map below overwrites any earlier entry
        // with the same ID.
        networkPlayers.Add(networkPlayer);
        mapIDsPlayers[playerID] = playerData;

        // Set the network player data, only important on the server
        if(Network.isServer)
        {
            playerData.NetworkPlayer = networkPlayer;
            networkPlayerData[networkPlayer] = playerData;
        }


        // isNew is false for the roster replays from OnPlayerConnected, and the local player's own
        // echo is excluded, so the sound plays only when someone else arrives.
        if(isNew && ! playerID.Equals(GameData.Instance.PlayerSelfData.UniqueID))
        {
            SoundManager.Instance.Play(SoundManager.Instance.userLoggedIn);
        }

        log.DebugFormat("{0} {1}:{2} registered successfully", playerName, networkPlayer.ipAddress, networkPlayer.port);
    }

    /// <summary>
    /// Sends one RPC per player to every other peer. The argument order must match the parameters
    /// of RPCUpdatePlayerStats exactly.
    /// </summary>
    public void UpdatePlayerStats()
    {
        List<PlayerData> players = Players;

        foreach(PlayerData playerData in players)
        {
            networkView.RPC("RPCUpdatePlayerStats", RPCMode.Others, 
                playerData.UniqueID,
                playerData.Stats.SessionCount,
                playerData.Stats.LevelTime,
                playerData.Stats.PlayTime,
                playerData.Stats.Wins,
                playerData.Stats.Loses,
                playerData.Stats.WallVictims,
                playerData.Stats.KamikazeCrashs,
                playerData.Stats.SuicideCount,
                playerData.Stats.ShotSelf,
                playerData.Stats.NoRespectCrashs);
        }
    }

    [RPC]
    public void RPCUpdatePlayerStats(
        String playerID, 
        int sessionCount,
        float levelTime,
        float playTime,
        int wins,
        int loses,
        int wallVictims,
        int kamikazeCrashs,
        int suicide,
        int shotSelf,
        int noRespectCrashs)
    {
        // Builds a new PlayerStats that replaces the old object rather than updating it.
        PlayerStats playerStats = new PlayerStats(sessionCount,
            levelTime, playTime, wins, loses,
            wallVictims, kamikazeCrashs, suicide,
            shotSelf, noRespectCrashs);

        PlayerData playerData = GetPlayer(playerID);
        playerData.Stats = playerStats;
    }

    /// <summary>
    /// Server side. Replays the roster to the new connection only: each other player's registration
    /// with isNew false plus their stats, then every team, then every membership, so all teams
    /// exist before any join is sent.
    /// </summary>
    void OnPlayerConnected(NetworkPlayer player)
    {
        log.InfoFormat("Player connected {0}:{1}, currently {2} players online - sending other players' data", player.ipAddress, player.port, networkPlayers.Count);
        RenraVelNetwork.Instance.AddPlayer(player);

        // Send current networkPlayers configuration to the new player
        foreach(NetworkPlayer other in networkPlayers)
        {
            log.DebugFormat("{0}:{1} =? {2}:{3}", player.ipAddress, player.port, other.ipAddress, other.port);
            // Skips the joining connection so it is not sent an entry of its own.
            if(! player.Equals(other))
            {
                PlayerData playerData = networkPlayerData[other];
                // Send each other registered player
                log.DebugFormat("Sending player:  {0} {1}:{2}", playerData.PlayerName, player.ipAddress, player.port);
                networkView.RPC("RPCRegisterUser", player, playerData.UniqueID, playerData.PlayerName, playerData.WallColor.r, playerData.WallColor.g, playerData.WallColor.b, false);
                networkView.RPC("RPCUpdatePlayerStats", player,
                    playerData.UniqueID,
                    playerData.Stats.SessionCount,
                    playerData.Stats.LevelTime,
                    playerData.Stats.PlayTime,
                    playerData.Stats.Wins,
                    playerData.Stats.Loses,
                    playerData.Stats.WallVictims,
                    playerData.Stats.KamikazeCrashs,
                    playerData.Stats.SuicideCount,
                    playerData.Stats.ShotSelf,
                    playerData.Stats.NoRespectCrashs);
            }
        }

        foreach(TeamData team in GameData.Instance.Teams)
        {
            MainConfig.Instance.networkView.RPC("RPCCreateTeam", player, team.UniqueID, team.TeamName);
        }

        foreach(TeamData team in GameData.Instance.Teams)
        {
            foreach(PlayerData playerData in team.TeamMembers)
            {
                MainConfig.Instance.networkView.RPC("RPCJoinTeam", player, team.UniqueID, playerData.UniqueID);
            }
        }
    }

    /// <summary>
    /// TryGetValue leaves playerData null for a connection that never registered, and Remove on a
    /// missing key does nothing.
    /// </summary>
    void OnPlayerDisconnected(NetworkPlayer player)
    {
        networkPlayers.Remove(player);
        PlayerData playerData;
        networkPlayerData.TryGetValue(player, out playerData);
        networkPlayerData.Remove(player);
        RenraVelNetwork.Instance.RemovePlayer(player);

        // Leave team; a player who dropped before his registration arrived has none to leave
        if (playerData != null)
        {
            // Both RPCs go to all peers, the host included, so every peer drops the player from
            // teams and from the ID roster.
            MainConfig.Instance.networkView.RPC("RPCJoinTeam", RPCMode.All, "", playerData.UniqueID);
            networkView.RPC("RPCOnPlayerDisconnected", RPCMode.All, playerData.UniqueID);
        }

        log.InfoFormat("Player disconnected {0}:{1}, currently {2} players online", player.ipAddress, player.port, networkPlayers.Count);

        // Cleanup when there are no players connected when running the standalone server
        if (GameData.Instance.IsStandaloneServer && networkPlayers.Count == 0)
        {
            // Cleanup when there are no players connected
            log.InfoFormat("No more players, cleaning up...");
            // Ensure that we leave no players and teams data behind
            GameData.Instance.Teams.Clear();
            // Remove all RPC calls
            Network.RemoveRPCsInGroup(NetworkManager.NV_GROUP_MANAGER);
            // Removes the RPCs the server still holds buffered for these groups, so a later joiner
            // is not sent any of them.
            Network.RemoveRPCsInGroup(CurrentLobbyGroup);
            Network.RemoveRPCsInGroup(CurrentChatGroup);
        }

        // Destroys the network objects whose view IDs belong to the departed connection.
        Network.DestroyPlayerObjects(player);
    }

    [RPC]
    public void RPCOnPlayerDisconnected(String uniqueID)
    {
        // The name is read before the entry is removed. This throws if the ID was never registered
        // on this peer.
        PlayerData playerData = GetPlayer(uniqueID);
        mapIDsPlayers.Remove(uniqueID);

        log.InfoFormat("Player disconnected: {0}", playerData.PlayerName);

        SoundManager.Instance.Play(SoundManager.Instance.userLoggedOut);
    }

    /// <summary>
    /// Both roles announce the shutdown in chat and leave their team while still connected, since
    /// those messages need the connection. A client then disconnects, and a host unregisters from
    /// the master server.
    /// </summary>
    void OnApplicationQuit()
    {
        log.Info("Closing game");
        if(Network.isClient)
        {
            log.Info("Disconnecting from server");
            SimpleChat.Instance.SendNetworkMessage(GameData.Instance.PlayerSelfData.PlayerName, "shut down game");
            // Ressigns team so that other players can see the disconnect
            mainConfiguration.JoinTeam(null, GameData.Instance.PlayerSelfData);
            Network.Disconnect();
        }
        if(Network.isServer)
        {
            log.Info("Shutting down server");
            SimpleChat.Instance.SendNetworkMessage(GameData.Instance.PlayerSelfData.PlayerName, "shut down game");
            // Ressigns team so that other players can see the disconnect
            mainConfiguration.JoinTeam(null, GameData.Instance.PlayerSelfData);
            MasterServer.UnregisterHost();
        }
    }

    /// <summary>
    /// Empties the teams and all three roster collections so a later connection starts clean, then
    /// calls GameFinished before ServerDisconnected.
    /// </summary>
    void OnDisconnectedFromServer()
    {
        log.Info("OnDisconnectedFromServer() started");
        GameData.Instance.Teams.Clear();

        mapIDsPlayers.Clear();
        networkPlayerData.Clear();
        networkPlayers.Clear();

        mainConfiguration.GameFinished();

        mainConfiguration.ServerDisconnected();

        log.Debug("OnDisconnectedFromServer() finished");
    }

    #endregion
    #region Special network section

    /// <summary>
    /// Enable disable level info updates for the current player (when leaving when game started that might not happen)
    /// </summary>
    /// <param name="enabled"></param>
    public void SetReceivingEnabled(bool enabled)
    {
        // Sends this peer's CurrentLevelGroup as an argument, so the server applies the caller's
        // group number rather than its own.
        networkView.RPC("RPCSetReceivingEnabled", RPCMode.Server, CurrentLevelGroup, enabled);
    }

    [RPC]
    public void RPCSetReceivingEnabled(int group, bool enabled, NetworkMessageInfo nmInfo)
    {
        // The sending connection, taken from nmInfo rather than from an argument, selects whose
        // updates are switched.
        RenraVelNetwork.Instance.SetSendingEnabled(group, nmInfo.sender, enabled);
    }


    #endregion
}
