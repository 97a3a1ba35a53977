/*
 * Runs the start menu and pre-game lobby as one object that survives level loads. Awake keeps the
 * first instance and destroys later copies, and OnGUI redraws the title, download progress,
 * configuration box and play button on every GUI pass while not in game. Offline, Play loads
 * Arena_01 directly; online, Play sends RPCServerLoadLevel to the server, which loads the level on
 * all peers through RPCLoadLevel once every team member has pressed Play. After loading, each peer
 * reports through OnNetworkLoadedLevel and RPCServerLoadedLevel, and the server spawns teams when
 * all have reported. Team lists live in GameData and are kept in step by applying each create,
 * delete, rename or join locally and then sending the same RPC to the other peers, while flags
 * such as isValid, isServerWaiting and blink are shared between the drawing methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Initialization, singleton, stateful in life time and loads arena components.
/// </summary>
[RequireComponent (typeof(NetworkView))]
public class MainConfig : MonoBehaviour
{
    /// <summary>
    /// The logger.
    /// </summary>
    private static readonly JCsLogger log = new JCsLogger(typeof(MainConfig));

    /// <summary>
    /// The main camera.
    /// </summary>
    public GameObject cameraMain = null;

    /// <summary>
    /// The skin of gui 
    /// </summary>
    public GUISkin mySkin = null;

    /// <summary>
    /// The backdrop of start menu
    /// </summary>
    public Texture2D backdrop = null;

    /// <summary>
    /// The instance of simple chat.
    /// </summary>
    public SimpleChat simpleChat = null;

    /// <summary>
    /// The blink interval up: 2 seconds
    /// </summary>
    public float blinkIntervalUp = 2f;

    /// <summary>
    /// The blink interval down: 0.5 seconds
    /// </summary>
    public float blinkIntervalDown = 0.5f;

    /// <summary>
    /// The show progress flag for Arena_01.
    /// True for showing progress, false if the level is ready to be playedd..
    /// </summary>
    public bool showProgress;

    /// <summary>
    /// The progress value with which the progress is initialized.
    /// </summary>
    public float progress = 5f;

    /// <summary>
    /// The default player name
    /// </summary>
    public string[] defaultNames = { 
                                         "Kevin", 
                                         "Tron", 
                                         "MCP", 
                                         "Troff", 
                                         "Unity", 
                                         "Cheetah3d", 
                                         "Zeno", 
                                         "David", 
                                         "Bash", 
                                         "Tux",
                                         "Notepad",
                                         "Dillinger",
                                         "Flynn"
                                     };

    /// <summary>
    /// Colors offered as one-click swatches in the individualization panel and used by
    /// PickRandomDefaultColor. The last entry averages cyan (0,1,1,1) and white (1,1,1,1), giving
    /// (0.5,1,1,1), a pale cyan.
    /// </summary>
    public Color[] defaultColors = new Color[]
                                   {
                                       Color.yellow,
                                       Color.magenta,
                                       Color.cyan,
                                       Color.red,
                                       Color.cyan/2f + Color.white/2f
                                   };

    /// <summary>
    /// The is in game flag.
    /// </summary>
    public bool isInGame;

    /// <summary>
    /// Picks a random name.
    /// </summary>
    /// <returns>The random name.</returns>
    public string PickRandomDefaultName()
    {
        // The integer overload of Random.Range excludes its upper bound, so with the 13 names the
        // index runs from 0 to 12 and every name can be picked; an empty array gives index 0,
        // which is out of range.
        return defaultNames[UnityEngine.Random.Range(0, defaultNames.Length)];
    }

    /// <summary>
    /// Picks a random color.
    /// </summary>
    /// <returns>The random color.</returns>
    public Color PickRandomDefaultColor()
    {
        // Same exclusive-upper-bound pick as the name chooser, so each of the five colors has an
        // equal chance.
        return defaultColors[UnityEngine.Random.Range(0, defaultColors.Length)];
    }

    /// <summary>
    /// Gets the game data.
    /// </summary>
    /// <value>The game data.</value>
    public GameData GameData
    {
        get
        {
            // Exposes the GameData singleton so the drawing code can write GameData.Teams,
            // GameData.TeamCount and similar members without repeating Instance.
            return GameData.Instance;
        }
    }

    /// <summary>
    /// Gets the player self.
    /// </summary>
    /// <value>The player self.</value>
    public PlayerData PlayerSelfData
    {
        get
        {
            // Reads through the GameData property above, so it reflects whatever record the
            // singleton currently holds for the local player.
            return GameData.PlayerSelfData;
        }
    }

    /// <summary>
    /// The instance of the singleton MainConfig.
    /// </summary>
    private static MainConfig instance;

    /// <summary>
    /// Gets the instance of this singleton MainConfig.
    /// </summary>
    /// <value>The instance.</value>
    public static MainConfig Instance
    {
        get
        {
            // Null until the first Awake runs; later copies never replace it because Awake
            // destroys them.
            return instance;
        }
    }

    /// <summary>
    /// Gets the x position of the play, config and quit button.
    /// </summary>
    /// <value>The x position of buttons.</value>
    public float XPosButtons
    {
        get
        {
            // Recomputed on every menu OnGUI pass from the screen width, so it is zero before that
            // first pass and follows window resizes afterwards.
            return xPosButtons;
        }
    }

    /// <summary>
    /// Gets the y position of the play, config and quit button.
    /// </summary>
    /// <value>The y position of buttons.</value>
    public float YPosButtons
    {
        get
        {
            // Set in OnGUI to sit just below the download label row; DrawConfigurationScreen also
            // uses it as the top edge of the configuration box.
            return yPosButtons;
        }
    }

    /// <summary>
    /// The margin for the window side. 
    /// </summary>
    public float sideMargin = 20f;

    /// <summary>
    /// The width of button.
    /// </summary>
    public float buttonWidth = 100f;

    /// <summary>
    /// The height of button.
    /// </summary>
    public float buttonHeight = 20f;

    /// <summary>
    /// The x position of buttons.
    /// </summary>
    private float xPosButtons;

    /// <summary>
    /// The y position of buttons.
    /// </summary>
    private float yPosButtons;

    /// <summary>
    /// The width of configuration box.
    /// </summary>
    public float configurationBoxWidth = 480f;

    /// <summary>
    /// The is loading flag.
    /// </summary>
    private bool isLoading;

    /// <summary>
    /// The scroll position stats.
    /// </summary>
    private Vector2 scrollPositionStats = Vector2.zero;

    /// <summary>
    /// The is configuration screen flag.
    /// </summary>
    public bool isConfigurationScreen = false;

    /// <summary>
    /// The is stat view flag.
    /// </summary>
    private bool isStatsView = false;

    /// <summary>
    /// The is valid flag for starting the game.
    /// </summary>
    private bool isValid = false;

    /// <summary>
    /// The flag when the player is in a team when playing multiplayer.
    /// </summary>
    private bool isInTeam = false;

    /// <summary>
    /// The is server ready flag.
    /// True if the server is ready, false if he with a round playing.
    /// </summary>
    private bool isServerReady = true;

    /// <summary>
    /// The flag when server is waiting for all players to press play to start game.
    /// </summary>
    private bool isServerWaiting = false;

    /// <summary>
    /// The flag when the server is waiting for the client to press play.
    /// </summary>
    private bool isWaitingForMyPlay = false;

    /// <summary>
    /// The teams with player count.
    /// </summary>
    private int teamsWithPlayers = 0;

    /// <summary>
    /// The total player count.
    /// </summary>
    private int totalPlayerCount = 0;

    /// <summary>
    /// The time playing.
    /// </summary>
    private float timePlaying = 0;

    /// <summary>
    /// The blink flag for displaying messages on gui.
    /// </summary>
    private bool blink;

    /// <summary>
    /// The has used ctrl key flag.
    /// True if key was pressed.
    /// Will stop displaying keyboard shortcut messages.
    /// </summary>
    private bool hasUsedCtrlKey;

    /// <summary>
    /// The has used enter key flag.
    /// True if key was pressed.
    /// Will stop displaying keyboard shortcut messages.
    /// </summary>
    private bool hasUsedEnterKey;

    // flags -------------------
    /// <summary>
    /// The net work creator flag.
    /// </summary>
    private bool netWorkCreator = false;

    /// <summary>
    /// Gets a value indicating whether this instance is server ready.
    /// </summary>
    /// <value><c>true</c> if this instance is server ready; otherwise, <c>false</c>.</value>
    public bool IsServerReady
    {
        get
        {
            // False between RPCIsServerPlaying(true) and either RPCIsServerPlaying(false) or
            // ServerDisconnected; while false, the team list hides Join, Leave and + and shows
            // round statistics instead.
            return isServerReady;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance was the creator of the multiplayer game.
    /// </summary>
    /// <value><c>true</c> if this instance is net work creator; otherwise, <c>false</c>.</value>
    public bool NetWorkCreator
    {
        get
        {
            // Becomes true the first time this peer presses Play; nothing in this class sets it
            // back to false.
            return netWorkCreator;
        }
    }

    /// <summary>
    /// The list of network player connected, if a client is in a multiplayer game.
    /// </summary>
    public List<NetworkPlayer> networkPlayers = new List<NetworkPlayer>(20);

    /// <summary>
    /// Was called on game finished.
    /// </summary>
    public void GameFinished()
    {
        // Clearing isInGame lets OnGUI draw the menu again, and clearing isLoading hides the
        // booting label, before the Startup level is loaded; this object itself survives that load
        // through DontDestroyOnLoad.
        isInGame = false;
        isLoading = false;
        Application.LoadLevel("Startup");
    }

    /// <summary>
    /// Called on a connected player, when a server disconencts.
    /// </summary>
    public void ServerDisconnected()
    {
        // Treats a lost server as not running a round, so the lobby team controls become available
        // again.
        isServerReady = true;
    }

    /// <summary>
    /// OnAwake this singleton instance.
    /// </summary>
    void Awake()
    {
        log.DebugFormat("{0}.Awake()", gameObject.name);

        // The camera is activated before the singleton check, so even a copy that is about to
        // destroy itself enables the scene camera; a standalone server skips this step. When no
        // camera is assigned, the first Camera found in the scene is used.
        if (!GameData.Instance.IsStandaloneServer)
        {
            if (cameraMain == null)
            {
                Camera camera = FindObjectOfType(typeof(Camera)) as Camera;
                cameraMain = camera.gameObject;
            }
            cameraMain.active = true;
        }

        // Only the first instance survives. A later copy, for example one created when a scene
        // holding this component is loaded again, is destroyed and returns before it can start its
        // own blink coroutine.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            log.Info("Starting up...");
            instance = this;
            // Keeps this object, its networkView and its running coroutines alive across
            // Application.LoadLevel, which lets the RPCLoadLevel coroutine continue after the
            // arena replaces the scene.
            DontDestroyOnLoad(gameObject);
        }

        // Started once per surviving instance; the coroutine runs for the object's lifetime and
        // drives every blinking label and the blinking play button.
        StartCoroutine(DoBlink());

        log.DebugFormat("{0}.Awake() finished", gameObject.name);
    }

    /// <summary>
    /// Start this instance. Called on start up script.
    /// </summary>
	void Start()
    {
        // Puts this component's RPCs in the lobby group, the same group that StartGame clears of
        // buffered RPCs and that RPCLoadLevel stops sending on while the level loads.
        networkView.group = NetworkManager.Instance.CurrentLobbyGroup;
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update()
    {
        
    }

    /// <summary>
    /// Do the blinking.
    /// </summary>
    public IEnumerator DoBlink()
    {
        // Loops for the object's lifetime: blink is true for blinkIntervalUp seconds, then false
        // for blinkIntervalDown, so with the defaults a label gated on blink is visible for 2 of
        // every 2.5 seconds. Changes to the intervals take effect at the next wait.
        while (true)
        {
            blink = true;
            yield return new WaitForSeconds(blinkIntervalUp);
            blink = false;
            yield return new WaitForSeconds(blinkIntervalDown);
        }
    }

    /// <summary>
    /// OnGUI this instance.
    /// </summary>
    void OnGUI()
    {
        // don't display on standalone server
        if (GameData.Instance.IsStandaloneServer
            && !NetworkManager.Instance.isStandaloneServerWithCamera)
            return;

        // The whole menu is skipped while in game; only the chat call at the end of the method
        // still runs when the network is active.
        if (!isInGame)
        {
            if (mySkin)
            {
                // The skin must be set before the FindStyle lookups below, such as mainmenutitle
                // and buttonPlayNow, because those lookups run against whatever skin is current.
                GUI.skin = mySkin;
            }
            else
            {
                log.Error("StartMenuGUI: GUI Skin object missing!");
            }

            // Measures the menu drawing; the stopwatch is finished in both branches near the end,
            // before DrawConfigurationScreen starts its own stopwatch.
            JCsProfilerMethod theCallWatch = JCsProfiler.Instance.StartCallStopWatch("MainConfig", gameObject.name, "OnGUI_noConfig");

            // logo background
            GUIStyle bgStyle = new GUIStyle();
            bgStyle.normal.background = backdrop;
            // The backdrop is drawn twice as wide as the screen is high and shifted left by three
            // quarters of any overflow. Example: at 1280x720 the image is 1440 wide and x is
            // (1280-1440)*0.75 = -120, so 120 pixels are cut on the left and 40 on the right.
            Rect bgStyleRect = new Rect(
                (Screen.width - Screen.height * 2) * 0.75f,
                0,
                Screen.height * 2,
                Screen.height
                );
            GUI.Label(bgStyleRect, "", bgStyle);

            // logo
            GUIContent titleContent = new GUIContent("OBVATO's Unity Multiplayer TRaceON");
            GUIStyle titleStyle = GUI.skin.FindStyle("mainmenutitle");
            Vector2 titleSize = titleStyle.CalcSize(titleContent);
            // Right-aligns the title so its right edge sits sideMargin pixels from the screen
            // edge; the download label and booting label reuse titlePosX as their left edge.
            float titlePosX = Screen.width - (titleSize.x + sideMargin);
            float titlePosY = sideMargin;

            // downloading
            float progressTitlePosY = titlePosY + titleSize.y + titleStyle.margin.top + titleStyle.margin.bottom;

            // The download row starts below the title plus the title style's top and bottom
            // margins, and it is measured even when it is not drawn because the button row is
            // placed below it.
            GUIContent progressTitleContent = new GUIContent("Downloading Arena 01...");
            Vector2 progressTitleSize = GUI.skin.label.CalcSize(progressTitleContent);

            // buttons position
            xPosButtons = Screen.width - (buttonWidth + sideMargin);
            // Buttons start one label height plus margins below the download row, so the layout
            // stays the same whether or not the progress bar is shown.
            yPosButtons = progressTitlePosY + progressTitleSize.y + GUI.skin.label.margin.top + GUI.skin.label.margin.bottom;

            Rect titleRect = new Rect(titlePosX, titlePosY, titleSize.x, titleSize.y);
            GUI.Label(titleRect, titleContent, titleStyle);

            // The bar appears when showProgress forces it or while the web stream has not yet
            // delivered Arena_01; once the level can be loaded and showProgress is false, it
            // disappears.
            if (showProgress || !Application.CanStreamedLevelBeLoaded("Arena_01"))
            {
                float labelWidth = progressTitleSize.x;
                float progressTitlePosX = titlePosX + labelWidth + GUI.skin.label.margin.right;
                // The bar takes the rest of the title width after the label and its right margin,
                // so label and bar together span exactly the title.
                float progressBarWidth = titleSize.x - (labelWidth + GUI.skin.label.margin.right);

                Rect progressTitleRect = new Rect(titlePosX, progressTitlePosY, labelWidth, progressTitleSize.y);
                GUI.Label(progressTitleRect, progressTitleContent);

                if (!showProgress)
                {
                    Rect loadingProgressRect = new Rect(progressTitlePosX, progressTitlePosY, progressBarWidth, progressTitleSize.y);
                    // The scrollbar serves as a bar: value 0 on a 0 to 10 range with a thumb 10
                    // times the stream progress wide, so a progress of 0.4 gives a thumb covering
                    // 4 of the 10 units.
                    GUI.HorizontalScrollbar(loadingProgressRect,
                        0f,
                        10f * Application.GetStreamProgressForLevel("Arena_01"),
                        0f,
                        10f);
                }
                else
                {
                    Rect loadingProgressRect = new Rect(progressTitlePosX, progressTitlePosY, progressBarWidth, progressTitleSize.y);
                    // Same bar, driven by the public progress field instead of the stream progress
                    // while showProgress is true.
                    GUI.HorizontalScrollbar(loadingProgressRect, 0f, 10f * progress, 0f, 10f);
                }
            }

            // quit or fullscreen button
            float quitPosY = yPosButtons + buttonHeight + 5;

            // The Quit or fullscreen button sits one button height plus 5 pixels below the
            // Configure/Play row. Web player builds get a fullscreen toggle in place of Quit.
            bool isWebPlayerMode = Application.platform == RuntimePlatform.OSXWebPlayer ||
                                     Application.platform == RuntimePlatform.WindowsWebPlayer;

            if (!isWebPlayerMode)
            {
                Rect quitRect = new Rect(xPosButtons, quitPosY, buttonWidth, buttonHeight);
                if (GUI.Button(quitRect, "Quit"))
                {
                    Application.Quit();
                }
            }
            else
            {
                string fullscreenLabel = Screen.fullScreen ? "[F]ullscreen off" : "[F]ullscreen";
                Rect quitRect = new Rect(xPosButtons, quitPosY, buttonWidth, buttonHeight);
                // The Ctrl+F shortcut also requires the current event to be KeyDown: OnGUI runs
                // several times per frame while GetKeyDown stays true for the whole frame, so this
                // check keeps one key press from toggling fullscreen more than once.
                if (GUI.Button(quitRect, fullscreenLabel)
                    || (Input.GetKey(KeyCode.LeftControl)
                    && Input.GetKeyDown(KeyCode.F)
                    && Event.current.type == EventType.KeyDown))
                {
                    Screen.fullScreen = !Screen.fullScreen;
                }
            }

            // loading below title if loading
            if (isLoading)
            {
                // Drawn at the download label's position, so while a level is booting it takes the
                // place of the download text.
                GUIContent loadingContent = new GUIContent("Booting Arena 01...");
                Vector2 loadingSize = GUI.skin.label.CalcSize(loadingContent);

                Rect loadingRect = new Rect(titlePosX, progressTitlePosY, loadingSize.x, loadingSize.y);
                GUI.Label(loadingRect,
                    loadingContent);
            }

            // help label for ctrl key
            if (!hasUsedCtrlKey && !simpleChat.showChat)
            {
                // Shortcut help shows at the bottom right until left Ctrl has been held once, and
                // only while the chat is hidden, because the Enter help uses the same spot. Its
                // text follows the screen: the Configure shortcut before configuration, then the
                // mode and Play shortcuts.
                GUIContent ctrlCInfoContent;
                if (!isConfigurationScreen)
                    ctrlCInfoContent = new GUIContent("Use left ctrl/strg + [c] to start [C]onfiguration with quick keyboard navigation!");
                else
                    ctrlCInfoContent = new GUIContent("Use left ctrl/strg + [t], [r], [s] or [m] to switch game modes or ctrl/strg + [p] to play!");

                Vector2 ctrlCInfoSize = GUI.skin.label.CalcSize(ctrlCInfoContent);

                Rect ctrlCInfoRect = new Rect(
                    Screen.width - (ctrlCInfoSize.x + sideMargin),
                    Screen.height - (ctrlCInfoSize.y + sideMargin),
                    ctrlCInfoSize.x,
                    ctrlCInfoSize.y
                    );

                GUI.Label(ctrlCInfoRect, ctrlCInfoContent);

                if (Input.GetKey(KeyCode.LeftControl))
                {
                    // Set once and never cleared in this class, so the hint stays hidden for the
                    // rest of the session.
                    hasUsedCtrlKey = true;
                }
            }

            // help label for enter key
            if (!hasUsedEnterKey && simpleChat.showChat)
            {
                // Shown in place of the Ctrl help whenever the chat is open and Return has not yet
                // been pressed.
                GUIContent enterInfoContent = new GUIContent("Use enter to focus chat now, or to show or hide chat window during game session!");
                Vector2 enterInfoSize = GUI.skin.label.CalcSize(enterInfoContent);

                Rect enterInfoRect = new Rect(
                    Screen.width - (enterInfoSize.x + sideMargin),
                    Screen.height - (enterInfoSize.y + sideMargin),
                    enterInfoSize.x,
                    enterInfoSize.y
                    );

                GUI.Label(enterInfoRect, enterInfoContent);

                if (Input.GetKey(KeyCode.Return))
                {
                    hasUsedEnterKey = true;
                }
            }

            // Before configuration, the button row holds only Configure, and not while a level is
            // booting. Nothing in this class clears isConfigurationScreen, and the Play button
            // then takes over the same rectangle.
            if (!isConfigurationScreen)
            {
                if (!isLoading)
                {
                    Rect configRect = new Rect(xPosButtons, yPosButtons, buttonWidth, buttonHeight);
                    // Same KeyDown event guard as the fullscreen shortcut, so Ctrl+C opens
                    // configuration once per press.
                    if (GUI.Button(configRect, "[C]onfigure") 
                        || (Input.GetKey(KeyCode.LeftControl)
                        && Input.GetKeyDown(KeyCode.C)
                        && Event.current.type == EventType.KeyDown))
                    {
                        isConfigurationScreen = true;
                    }
                }
                theCallWatch.CallIsFinished();
            }
            else
            {
                // isValid is reset to true on every pass, and the drawing methods then clear it
                // for a dark wall color, an offline Multiplayer selection or unmet network rules,
                // so Play appears only when the current pass found nothing wrong. Drawing the
                // configuration before the Play button lets those checks take effect in the same
                // pass.
                isValid = true;

                theCallWatch.CallIsFinished();
                DrawConfigurationScreen(yPosButtons);

                if (isValid && Application.CanStreamedLevelBeLoaded("Arena_01"))
                {
                    // While the server waits for other players, the button is drawn only in the
                    // blink-on phase, so it flashes as Waiting; in every other state it is drawn
                    // on each pass.
                    if (!(isServerWaiting && !blink))
                    {
                        GUIStyle style = GUI.skin.button;
                        // The highlighted buttonPlayNow style is used in the blink-on phase when
                        // this peer is waiting for others or has been asked to press Play.
                        if (isServerWaiting || isWaitingForMyPlay)
                            if (blink)
                                style = GUI.skin.FindStyle("buttonPlayNow");

                        Rect playRect = new Rect(xPosButtons, yPosButtons, buttonWidth, buttonHeight);
                        // A click or Ctrl+P calls StartGame in either state, whether the label
                        // reads Play or Waiting.
                        if (GUI.Button(playRect, !isServerWaiting ? "[P]lay" : "Waiting", style)
                        || (Input.GetKey(KeyCode.LeftControl)
                        && Input.GetKeyDown(KeyCode.P)
                        && Event.current.type == EventType.KeyDown))
                        {
                            StartGame();
                        }
                    }
                }
            }
        }

        // Runs whether or not a game is running, so the chat window stays available during a
        // network match; it is skipped offline or when no SimpleChat is assigned.
        if (GameData.Instance.IsNetworkActive && simpleChat != null)
        {
            simpleChat.OnGUICustom();
        }
    }

    /// <summary>
    /// Starts a game.
    /// </summary>
    private void StartGame()
    {
        log.Debug("Starting game...");
        // Online, buffered RPCs of the lobby group are dropped first, so peers that join later do
        // not receive them again.
        if (GameData.Instance.IsNetworkActive)
        {
            log.Debug("Removing old buffered RPCs");
            Network.RemoveRPCsInGroup(NetworkManager.Instance.CurrentLobbyGroup);
        }
        // Set for both offline and online starts.
        netWorkCreator = true;
        if (GameData.Instance.IsNetworkActive)
        {
            log.Debug("Loading level via RPC");
            // Online, nothing is loaded here: the server collects ready players and answers with
            // RPCLoadLevel, and until then isServerWaiting makes the Play button flash as Waiting.
            networkView.RPC("RPCServerLoadLevel", RPCMode.Server, "Arena_01");
            isServerWaiting = true;
        }
        else
        {
            log.Debug("Loading level directly");
            // Offline, the arena loads at once, without any level prefix or message queue
            // handling.
            LoadLocalLevel("Arena_01");
        }
    }

    /// <summary>
    /// Loads level.
    /// </summary>
    /// <param name="level">Level.</param>
    public void LoadLocalLevel(string level)
    {
        // isLoading is set and cleared within this one call, around the profiled LoadLevel.
        isLoading = true;
        log.DebugFormat("Loading level {0}", level);
        JCsProfilerMethod theCallWatch = JCsProfiler.Instance.StartCallStopWatch("MainConfig", gameObject.name, "LoadLocalLevel");
        Application.LoadLevel(level);
        theCallWatch.CallIsFinished();
        log.DebugFormat("Level {0} loaded", level);
        isLoading = false;
    }

    /// <summary>
    /// RPC callback on the server of MainConfig object.
    /// </summary>
    /// <param name="level">Level.</param>
    /// <param name="info">Info.</param>
    [RPC]
    public void RPCServerLoadLevel(string level, NetworkMessageInfo info)
    {
        // Runs on the server. The sender is marked ready and every team member is counted; members
        // not yet ready are asked through RPCNotifyPlayerToStart to press Play, so each Play press
        // sends that request again to everyone still missing.
        PlayerData player = NetworkManager.Instance.GetPlayer(info.sender);
        player.IsReadyToPlay = true;
        int playersReady = 0;
        int playerCount = 0;
        foreach (TeamData team in GameData.Instance.Teams)
        {
            foreach (PlayerData member in team.TeamMembers)
            {
                playerCount++;
                // check if ready
                if (member.IsReadyToPlay)
                {
                    playersReady++;
                }
                else
                {
                    // notify player to start
                    networkView.RPC("RPCNotifyPlayerToStart", member.NetworkPlayer);
                }
            }
        }
        // test if all ready
        if (playersReady == playerCount)
        {
            // tell all to start
            SimpleChat.Instance.SendGameMessage("Game is starting!!!");
            // Once all counted members are ready, every peer loads the level with a prefix one
            // above the last, so network messages of the previous level can be told apart.
            // Example: LastLevelPrefix 3 sends 4. If the teams have no members at all, both counts
            // are 0 and the level also starts.
            networkView.RPC("RPCLoadLevel", RPCMode.All, level, NetworkManager.Instance.LastLevelPrefix + 1);
            // Buffered, so peers that connect during the round also receive it, get isServerReady
            // false and see round statistics instead of the join buttons.
            networkView.RPC("RPCIsServerPlaying", RPCMode.AllBuffered, true);

            // reset state
            foreach (TeamData team in GameData.Instance.Teams)
            {
                foreach (PlayerData member in team.TeamMembers)
                {
                    // Ready flags are cleared so the next round again needs every member to press
                    // Play.
                    member.IsReadyToPlay = false;
                }
            }
        }
        else
        {
            // Example: with 4 members of whom 3 have pressed Play, the chat message reports 3 of
            // 4.
            string msg = string.Format("{0} is ready - now {1} of {2} players agreed to start session!", player.PlayerName, playersReady, playerCount);
            SimpleChat.Instance.SendGameMessage(msg);
        }
    }

    /// <summary>
    /// Callback when the arena level was loaded.
    /// </summary>
    void OnNetworkLoadedLevel()
    {
    	//Tell our server that we have loaded the scene
        if (!GameData.Instance.IsStandaloneServer)
        {
            // Each peer that is not a standalone server reports to the server when its arena has
            // loaded; this method is reached through the OnNetworkLoadedLevel message that
            // RPCLoadLevel sends to every GameObject.
            networkView.RPC("RPCServerLoadedLevel", RPCMode.Server);
        }
    }

    /// <summary>
    /// RPC callback to notify an PlayerData.
    /// </summary>
    [RPC]
    public void RPCNotifyPlayerToStart()
    {
        // Sets the flag that gives the Play button its highlighted style and makes the lobby show
        // the press-Play prompt; RPCLoadLevel clears it.
        isWaitingForMyPlay = true;
    }

    /// <summary>
    /// RPC callback on the server to report from single PlayerData.
    /// </summary>
    /// <param name="info">The message info.</param>
    [RPC]
    public void RPCServerLoadedLevel(NetworkMessageInfo info)
    {
        // Runs on the server and mirrors RPCServerLoadLevel with HasLoadedLevel: only when every
        // team member has reported are the flags reset and the teams spawned, so spawning starts
        // once per round, after the last peer has loaded.
        PlayerData player = NetworkManager.Instance.GetPlayer(info.sender);
        player.HasLoadedLevel = true;
        int playersReady = 0;
        int playerCount = 0;
        foreach (TeamData team in GameData.Instance.Teams)
        {
            foreach (PlayerData member in team.TeamMembers)
            {
                playerCount++;
                // check if ready
                if (member.HasLoadedLevel)
                {
                    playersReady++;
                }
            }
        }
        // test if all ready
        if (playersReady == playerCount)
        {
            // reset state
            foreach (TeamData team in GameData.Instance.Teams)
            {
                foreach (PlayerData member in team.TeamMembers)
                {
                    member.HasLoadedLevel = false;
                }
            }

            // Spawning runs as a coroutine on this object, which survives level loads.
            StartCoroutine(LevelStatus.Instance.SpawnTeamsNetwork());
        }
    }

    /// <summary>
    /// RPC callback on the arena level on all to set is in round state.
    /// </summary>
    /// <param name="serverPlaying">Is a round played?</param>
    [RPC]
    public void RPCIsServerPlaying(bool serverPlaying)
    {
        // Inverted on receipt: true means a round is being played, so the server is not ready for
        // new joins.
        isServerReady = !serverPlaying;
    }

    /// <summary>
    /// RPC callback for Global server to get stats info.
    /// </summary>
    /// <param name="teamsWithPlayers">Teams with players.</param>
    /// <param name="totalPlayerCount">Total player count.</param>
    /// <param name="timePlaying">Time playing.</param>
    [RPC]
    public void RPCUpdateCurrentGameStats(int teamsWithPlayers, int totalPlayerCount, float timePlaying)
    {
        // Only stores the values; DrawMultiplayerConfiguration shows them while isServerReady is
        // false, with timePlaying rounded to whole seconds.
        this.teamsWithPlayers = teamsWithPlayers;
        this.totalPlayerCount = totalPlayerCount;
        this.timePlaying = timePlaying;
    }

    /// <summary>
    /// RPC callback for MainConfig object to load the level.
    /// </summary>
    /// <param name="level">Level.</param>
    /// <param name="levelPrefix">Level prefix.</param>
	[RPC]
    public IEnumerator RPCLoadLevel(string level, int levelPrefix)
    {
        // Both waiting flags are cleared first, so the blinking prompts stop even if this peer
        // aborts the load below.
        isServerWaiting = false;
        isWaitingForMyPlay = false;

        // Stored before loading so that on the server the next RPCServerLoadLevel sends a prefix
        // one higher.
        NetworkManager.Instance.LastLevelPrefix = levelPrefix;

        if (GameData.Instance.IsNetworkActive)
        {
            log.DebugFormat("RPC-Call started: RPCLoadLevel(level={0}, levelPrefix={1})", level, levelPrefix);
            // A standalone server loads without the team check. Every other peer loads only if the
            // local player is found in some team and the level can be loaded; the inner break ends
            // only the member loop, and isInTeam stays true.
            if (!GameData.IsStandaloneServer)
            {
                isInTeam = false;
                foreach (TeamData team in GameData.Instance.Teams)
                {
                    foreach (PlayerData member in team.TeamMembers)
                    {
                        if (member.UniqueID.Equals(PlayerSelfData.UniqueID))
                        {
                            isInTeam = true;
                            break;
                        }
                    }
                }

                // check if level can be loaded
                isValid = isInTeam && Application.CanStreamedLevelBeLoaded(level);

                // A peer outside all teams, or without the streamed level, stops receiving the
                // level group from every connection and returns before loading, so it stays in the
                // menu while the others play.
                if (!isValid)
                {
                    // to disable receiving of messages from each connection in level specific group
                    foreach (NetworkPlayer item in Network.connections)
                    {
                        Network.SetReceivingEnabled(item, NetworkManager.Instance.CurrentLevelGroup, false);
                    }

                    // to disable receiving of messages to level specific group
                    NetworkManager.Instance.SetReceivingEnabled(false);

                    // abort
                    yield break;
                }

                // to enable receiving of messages from each connection in level specific group
                foreach (NetworkPlayer item in Network.connections)
                {
                    // Receiving on the level group is switched back on, which undoes an earlier
                    // abort on this peer.
                    Network.SetReceivingEnabled(item, NetworkManager.Instance.CurrentLevelGroup, true);
                }

                // to enable receiving of messages to level specific group
                NetworkManager.Instance.SetReceivingEnabled(true);
            }

            // forbid sending and queueing messages to next game instance
            Network.SetSendingEnabled(networkView.group, false);
            // With sending on the group stopped and incoming messages held in the queue, none are
            // handled while the old scene is replaced; the prefix is then set so messages of the
            // new level carry it.
            Network.isMessageQueueRunning = false;

            Network.SetLevelPrefix(levelPrefix);
        }

        // Shows the booting label and hides Configure; it is cleared at the end, after the network
        // wait when online.
        isLoading = true;
        log.DebugFormat("Loading level {0}", level);
        JCsProfilerMethod theLevelLoadCallWatch = JCsProfiler.Instance.StartCallStopWatch("MainConfig", gameObject.name, "RPCLoadLevel.LL");
        Application.LoadLevel(level);
        theLevelLoadCallWatch.CallIsFinished();
        log.DebugFormat("Level {0} loaded", level);

        if (GameData.Instance.IsNetworkActive)
        {
            //wait a moment to make sure everything-else has been initialized
            yield return new WaitForEndOfFrame();
            // Queued messages are released only after this delay, at the earliest one frame end
            // plus 0.5 seconds after the load call.
            yield return new WaitForSeconds(0.5f);

            //enable sending and queueing messages to next game instance
            Network.isMessageQueueRunning = true;
            // Sending is turned back on after the queue resumes, the reverse order of the pause
            // above.
            Network.SetSendingEnabled(networkView.group, true);
            log.DebugFormat("RPC-Call finished: RPCLoadLevel(level={0}, levelPrefix={1})", level, levelPrefix);

            //allow all gameObjects find others  
            object[] objects = FindObjectsOfType(typeof(GameObject));
            foreach (GameObject o in objects)
            {
                // DontRequireReceiver lets objects without the handler ignore the message; this
                // object's own OnNetworkLoadedLevel then reports the load to the server.
                o.SendMessage("OnNetworkLoadedLevel", SendMessageOptions.DontRequireReceiver);
            }
        }
        // Also reached offline, where the load has no network wait around it.
        isLoading = false;
    }

    /// <summary>
    /// Draws the configuration screen.
    /// </summary>
    /// <param name="yPos">Y position.</param>
    private void DrawConfigurationScreen(float yPos)
    {
        JCsProfilerMethod theCallWatch = JCsProfiler.Instance.StartCallStopWatch("MainConfig", gameObject.name, "DrawConfigurationScreen");

        // On screens 1030 pixels wide or narrower, the box sits at the left margin; on wider
        // screens it ends sideMargin left of the button column. Example: width 1280 with the
        // defaults puts the buttons at 1160 and the box at 1160-500 = 660.
        float xPos = sideMargin;
        if (Screen.width > 1030)
        {
            xPos = XPosButtons - (configurationBoxWidth + sideMargin);
        }
        // The height fills the screen minus equal space above and below, but never less than 290.
        // Example: height 720 with yPos 80 gives 560; height 400 gives 240, raised to 290.
        Rect boxRect = new Rect(xPos, yPos, configurationBoxWidth, Mathf.Max(290f, Screen.height - 2 * yPos));

        GUI.BeginGroup(boxRect);
        // Inside a GUI group coordinates are relative, so the box and layout area start again from
        // the group's origin.
        boxRect = new Rect(0, 0, boxRect.width, boxRect.height);
        GUI.Box(boxRect, "");

        // preparing layout
        GUILayout.BeginArea(boxRect);
        GUILayout.BeginHorizontal();
        // Adds 20 pixels of padding on both sides of the content column.
        GUILayout.Space(20);
        GUILayout.BeginVertical();

        // Copies the label style, borrows font and bottom margin from guititle and text color from
        // mainmenutitle; the same copy goes to both panels so their headings match.
        GUIStyle guiTitleStyle = new GUIStyle(GUI.skin.label);
        guiTitleStyle.font = GUI.skin.FindStyle("guititle").font;
        guiTitleStyle.normal.textColor = GUI.skin.FindStyle("mainmenutitle").normal.textColor;
        guiTitleStyle.margin.bottom = GUI.skin.FindStyle("guititle").margin.bottom;

        DrawIndividualization(guiTitleStyle);

        DrawConfiguration(guiTitleStyle);

        GUILayout.EndVertical();
        GUILayout.Space(20);
        GUILayout.EndHorizontal();
        GUILayout.EndArea();

        GUI.EndGroup();

        theCallWatch.CallIsFinished();
    }

    /// <summary>
    /// Draws the player customization gui.
    /// </summary>
    /// <param name="guiTitleStyle">GUI Title style.</param>
    private void DrawIndividualization(GUIStyle guiTitleStyle)
    {
        GUILayout.Label("Individualization", guiTitleStyle);

        GUILayout.BeginHorizontal();

        // textfield and color gui
        GUILayout.BeginVertical();
        GUIContent nameContent = new GUIContent("Your name in the game: ");
        GUIContent wallColorContent = new GUIContent("The color of your lightwall: ");
        GUIContent textfieldContent = new GUIContent("Mr. Coolio");

        // name label needs a fixed width: the longest label
        Vector2 textFieldWidth = GUI.skin.label.CalcSize(wallColorContent);
        // Both row labels take the width of the longer wall-color text plus 10 pixels so the rows
        // line up, and the name field is sized to fit a sample name.
        Vector2 playerNameTextFieldWidth = GUI.skin.textField.CalcSize(textfieldContent);

        GUILayout.BeginHorizontal();
        textFieldWidth = new Vector2(textFieldWidth.x + 10, textFieldWidth.y);
        GUILayout.Label(nameContent, GUILayout.Width(textFieldWidth.x));
        // Offline, the name is editable and capped at 10 characters, and the color label gets its
        // own row. Online, the name is shown read-only and the color swatch follows on the same
        // row without its label.
        if (!GameData.Instance.IsNetworkActive)
        {
            PlayerSelfData.PlayerName = GUILayout.TextField(PlayerSelfData.PlayerName, 10, GUILayout.Width(playerNameTextFieldWidth.x));
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.Label(wallColorContent, GUILayout.Width(textFieldWidth.x));
        }
        else
        {
            GUILayout.Label(PlayerSelfData.PlayerName, GUILayout.Width(playerNameTextFieldWidth.x));
        }

        // The swatch is an empty text field tinted with the wall color; the previous background
        // color is restored so later controls are not tinted.
        Color oldBackgroundColor = GUI.backgroundColor;
        GUI.backgroundColor = PlayerSelfData.WallColor;
        GUIStyle bgtextfield = GUI.skin.FindStyle("bgtextfield");
        GUILayout.TextField("", bgtextfield, GUILayout.Width(playerNameTextFieldWidth.x));
        GUI.backgroundColor = oldBackgroundColor;

        GUILayout.EndHorizontal();
        if (!GameData.Instance.IsNetworkActive)
        {
            GUILayout.BeginHorizontal();
            // Offline only: one preset swatch per entry of defaultColors, each of which sets the
            // wall color when clicked.
            foreach (Color color in defaultColors)
            {
                DrawColorButton(color, 20f);
            }
            GUILayout.EndHorizontal();
        }

        GUILayout.EndVertical();

        // sliders on right
        if (!GameData.Instance.IsNetworkActive)
        {
            GUILayout.Space(5);
            // Vertical sliders with top value 1 and bottom value 0 edit the red, green and blue
            // channels of the player's wall color in place.
            PlayerSelfData.WallColor.r = GUILayout.VerticalSlider(PlayerSelfData.WallColor.r, 1.0f, 0.0f, GUILayout.Height(65));
            PlayerSelfData.WallColor.g = GUILayout.VerticalSlider(PlayerSelfData.WallColor.g, 1.0f, 0.0f, GUILayout.Height(65));
            PlayerSelfData.WallColor.b = GUILayout.VerticalSlider(PlayerSelfData.WallColor.b, 1.0f, 0.0f, GUILayout.Height(65));

            // A grayscale under 0.2 clears isValid, which hides Play for this pass. Example: pure
            // blue has a grayscale of about 0.11 and is rejected; pure red, about 0.30, passes.
            if (PlayerSelfData.WallColor.grayscale < 0.2f)
            {
                isValid = false;
                DrawErrorLabel("Wall color is too dark!");
            }
        }

        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Draws the error label.
    /// </summary>
    /// <param name="msg">Message.</param>
    private void DrawErrorLabel(string msg)
    {
        // Copies the label style and swaps in only the errormsg text color, keeping the other
        // label settings.
        GUILayout.Space(5);
        GUIStyle style = new GUIStyle(GUI.skin.label);
        style.normal.textColor = GUI.skin.FindStyle("errormsg").normal.textColor;
        GUILayout.Label(msg, style);
    }

    /// <summary>
    /// Draws the color button.
    /// </summary>
    /// <param name="color">Color.</param>
    /// <param name="width">Width.</param>
    private void DrawColorButton(Color color, float width)
    {
        // Tints the bgtextfield style with the given color. Any click copies that color to the
        // local player's wall color, including when the swatch belongs to another team member in
        // the lobby list.
        Color oldBackgroundColor = GUI.backgroundColor;
        GUI.backgroundColor = color;
        GUIStyle bgtextfield2 = GUI.skin.FindStyle("bgtextfield");
        if (GUILayout.Button("   ", bgtextfield2, GUILayout.Width(width)))
        {
            PlayerSelfData.WallColor = color;
        }
        GUI.backgroundColor = oldBackgroundColor;
    }

    /// <summary>
    /// The GameType enumeration.
    /// </summary>
    public enum GameType { Tutorial, Practice, SinglePlayer, Multiplayer }

    /// <summary>
    /// The selected game type for this match.
    /// </summary>
    public GameType selectedGameType = GameType.Tutorial;

    /// <summary>
    /// Draws the game setup.
    /// </summary>
    /// <param name="guiTitleStyle">GUI title style.</param>
    private void DrawConfiguration(GUIStyle guiTitleStyle)
    {
        // Stays true throughout, so the &= steps below leave isValid as it was.
        bool isInValid = true;

        if (GameData.Instance.IsNetworkActive)
        {
            // Online, no mode toggles are drawn: Play needs the local player in a team, no round
            // running, and at least two teams unless the server runs in test mode.
            isValid = isInTeam && isServerReady && (GameData.Instance.Teams.Count > 1 || NetworkManager.Instance.isStandaloneServerWithTestMode);
        }
        else
        {
            // Offline there is nothing to wait for, so both waiting flags are cleared on each
            // pass.
            isServerWaiting = false;
            isWaitingForMyPlay = false;

            GUILayout.Label("Configuration", guiTitleStyle);

            GUILayout.BeginHorizontal();

            GUILayout.BeginVertical();

            // A GUILayout toggle returns its new state, so the selected mode's toggle returns true
            // on every pass and assigns the mode again. Example: with Tutorial selected, clicking
            // Practice makes Tutorial's toggle return true first and Practice's next, so Practice
            // wins; clicking the toggle that is already selected returns false, and no branch
            // changes the mode.
            if(GUILayout.Toggle(selectedGameType == GameType.Tutorial, "Play [T]utorial")
                || (Input.GetKey(KeyCode.LeftControl)
                && Input.GetKeyDown(KeyCode.T)))
            {
                selectedGameType = GameType.Tutorial;
                isValid &= isInValid;
            }

            if (GUILayout.Toggle(selectedGameType == GameType.Practice, "P[r]actice TRaceON")
                || (Input.GetKey(KeyCode.LeftControl)
                && Input.GetKeyDown(KeyCode.R)))
            {
                selectedGameType = GameType.Practice;
                isValid &= isInValid;
            }

            GUILayout.EndVertical();

            GUILayout.BeginVertical();

            if (GUILayout.Toggle(selectedGameType == GameType.SinglePlayer, "[S]ingle Player")
                || (Input.GetKey(KeyCode.LeftControl)
                && Input.GetKeyDown(KeyCode.S)))
            {
                selectedGameType = GameType.SinglePlayer;
                isValid &= isInValid;
            }

            if (GUILayout.Toggle(selectedGameType == GameType.Multiplayer, "[M]ultiplayer")
                || (Input.GetKey(KeyCode.LeftControl)
                && Input.GetKeyDown(KeyCode.M)))
            {
                selectedGameType = GameType.Multiplayer;
                // Offline Multiplayer keeps isValid false, so Play stays hidden until a network
                // session is active and the network rules apply instead.
                isValid = false;
            }

            GUILayout.EndVertical();

            GUILayout.EndHorizontal();
        }

        // The panel below the toggles follows the selected mode; online, this is the mode that was
        // selected before connecting.
        switch (selectedGameType)
		{
            case GameType.Tutorial:
                // nothing yet
                break;
            case GameType.Practice:
                // Practice and single player share one method; the flag adds the team and
                // proactivity sliders.
                DrawConfigurationPracticeSinglePlayer(guiTitleStyle, true);
                break;
            case GameType.SinglePlayer:
                DrawConfigurationPracticeSinglePlayer(guiTitleStyle, false);
                break;
            case GameType.Multiplayer:
                DrawConfigurationMultiPlayer(guiTitleStyle);
                break;
		}
    }

    /// <summary>
    /// Draws the configuration for practice session or single player session.
    /// </summary>
    /// <param name="guiTitleStyle">GUI title style.</param>
    /// <param name="practice">Flag for practice session (true). False for single player session.</param>
    private void DrawConfigurationPracticeSinglePlayer(GUIStyle guiTitleStyle, bool practice)
    {
        if (practice)
        {
            GUILayout.Label("Configuration for Practice Session", guiTitleStyle);
        }
        else
        {
            GUILayout.Label("Configuration for Single Player", guiTitleStyle);
        }

        GUILayout.BeginHorizontal();

        GUILayout.BeginVertical();
        GUIContent teamsCountContent = new GUIContent("Team Count: ");
        GUIContent teamSizeContent = new GUIContent("Team Size: ");
        GUIContent enemyDifficultyTextContent = new GUIContent("Enemy Difficulty: ");
        GUIContent proactivityContent = new GUIContent("Enemy Proactivity: ");
        // name label needs a fixed width: the longest label
        Vector2 labelWidth = GUI.skin.label.CalcSize(proactivityContent);
        // Labels share the width of the longest text, Enemy Proactivity, plus 10 pixels so the
        // sliders line up.
        labelWidth = new Vector2(labelWidth.x + 10, labelWidth.y);
        GUILayoutOption labelWidthOption = GUILayout.Width(labelWidth.x);
        GUILayoutOption sliderWidth = GUILayout.Width(120);

        GUILayoutOption textWidth = GUILayout.Width(15);
        GUIStyle labelRightAligned = new GUIStyle(GUI.skin.label);
        labelRightAligned.alignment = TextAnchor.UpperRight;

        if (practice)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(teamsCountContent, labelWidthOption);
            // Sliders return floats, and rounding snaps them to whole numbers: team count 1 to 4,
            // team size 1 to 5. Example: a slider value of 2.6 stores 3.
            GameData.TeamCount = Mathf.RoundToInt(GUILayout.HorizontalSlider(GameData.TeamCount, 1.0f, 4f, sliderWidth));
            GUILayout.Label(GameData.TeamCount.ToString(), labelRightAligned, textWidth);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label(teamSizeContent, labelWidthOption);
            GameData.TeamSize = Mathf.RoundToInt(GUILayout.HorizontalSlider(GameData.TeamSize, 1.0f, 5, sliderWidth));
            GUILayout.Label(GameData.TeamSize.ToString(), labelRightAligned, textWidth);
            GUILayout.EndHorizontal();
        }

        GUILayout.BeginHorizontal();
        GUILayout.Label(enemyDifficultyTextContent, labelWidthOption);
        // Difficulty from 1 to 10 is the only setting shown in both single player and practice.
        GameData.DifficultyLevel = Mathf.RoundToInt(GUILayout.HorizontalSlider(GameData.DifficultyLevel, 1.0f, 10f, sliderWidth));
        GUILayout.Label(GameData.DifficultyLevel.ToString(), labelRightAligned, textWidth);
        GUILayout.EndHorizontal();

        if (practice)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(proactivityContent, labelWidthOption);
            // Proactivity ranges from 0 to 40 and is shown for practice only.
            GameData.ProactiveLevel = Mathf.RoundToInt(GUILayout.HorizontalSlider(GameData.ProactiveLevel, 0f, 40f, sliderWidth));
            GUILayout.Label(GameData.ProactiveLevel.ToString(), labelRightAligned, textWidth);
            GUILayout.EndHorizontal();
        }

        GUILayout.EndVertical();
        // A 1 by 1 practice setup only shows a warning; it does not clear isValid, so Play stays
        // available.
        if (practice && GameData.TeamCount == 1 && GameData.TeamSize == 1)
        {
            DrawErrorLabel("You'll be playing alone!");
        }

        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Draws the configuration for multiplayer session.
    /// </summary>
    /// <param name="guiTitleStyle">GUI title style.</param>
    private void DrawConfigurationMultiPlayer(GUIStyle guiTitleStyle)
    {
        GUILayout.Label("Configuration for Multiplayer", guiTitleStyle);

        GUILayoutOption buttonWidth = GUILayout.Width(120);

        GUILayout.BeginHorizontal();
        // Login is offered until connected as a client; it turns off the NAT check panel and
        // starts fetching the host list, which ShowHostList then draws.
        if (!Network.isClient)
        {
            if (GUILayout.Button("[L]ogin", buttonWidth)
            || (Input.GetKey(KeyCode.LeftControl)
            && Input.GetKeyDown(KeyCode.L)))
            {
                NetworkManager.Instance.DoServerCheck = false;
                StartCoroutine(NetworkManager.Instance.GetHostList());
            }
        }

        if (Network.isClient)
        {
            // The two toggles act as a pair: the Teams toggle shows the inverse of isStatsView and
            // its result is inverted back, so clicking either one switches the view.
            isStatsView = !GUILayout.Toggle(!isStatsView, "Teams");
            GUILayout.Space(5);
            isStatsView = GUILayout.Toggle(isStatsView, "Stats");

            GUILayout.FlexibleSpace();

            // The chat notice and team removal go out while still connected, then the connection
            // closes and the local team list is emptied.
            if (GUILayout.Button("Disconnect", buttonWidth))
            {
                SimpleChat.Instance.SendNetworkMessage(PlayerSelfData.PlayerName, "signed off");
                JoinTeam(null, PlayerSelfData);
                Network.Disconnect();
                GameData.Teams.Clear();
            }
        }

        if (Network.isServer)
        {
            // Like Disconnect, but this also removes the host from the master server list before
            // closing.
            if (GUILayout.Button("Stop Server", buttonWidth))
            {
                SimpleChat.Instance.SendNetworkMessage(PlayerSelfData.PlayerName, "closed server");
                JoinTeam(null, PlayerSelfData);
                MasterServer.UnregisterHost();
                Network.Disconnect();
                GameData.Teams.Clear();
            }
        }
        else if(NetworkManager.Instance.isActiveServerBuild)
        {
            if (!Network.isClient)
            {
                if(GUILayout.Button("NAT-Check", buttonWidth))
                {
                    NetworkManager.Instance.DoServerCheck = true;
                }

                // Because of the &&, the Start Server button is not drawn at all unless this build
                // can act as server; starting also opens the chat window.
                if(NetworkManager.Instance.CanBeServer && GUILayout.Button("Start Server", buttonWidth))
                {
                    NetworkManager.Instance.StartServer();
                	simpleChat.showChat = true;
                }
            }
        }

        GUILayout.EndHorizontal();

        // The NAT panel shows the test result text on each pass; Retest probes the public address
        // again and forces a new connection test.
        if (NetworkManager.Instance.DoServerCheck && NetworkManager.Instance.isActiveServerBuild)
        {
            GUILayout.BeginVertical();
            GUILayout.Label(NetworkManager.Instance.TestNAT());

            if (GUILayout.Button("Retest connection"))
            {
                Debug.Log("Redoing connection test");
                NetworkManager.Instance.ProbePublicIP();
                Network.TestConnection(true);
            }
            GUILayout.EndVertical();
        }

        // Drawn while the host list request is active; Connect turns the request off, which hides
        // this list.
        if (NetworkManager.Instance.RequestingHostList)
        {
            ShowHostList();
        }

        // Teams or stats show only once connected as client or server.
        if (GameData.Instance.IsNetworkActive)
        {
            if (isStatsView)
            {
                DrawStatsViewer(guiTitleStyle);
            }
            else
            {
                DrawMultiplayerConfiguration();
            }
        }
    }

    /// <summary>
    /// Draws the stats viewer.
    /// </summary>
    /// <param name="guiTitleStyle">GUI title style.</param>
    private void DrawStatsViewer(GUIStyle guiTitleStyle)
    {
        // Column widths come from sample texts, a sample name for the name column and the widest
        // heading, Kamikaze, for the values.
        Vector2 nameSize = GUI.skin.label.CalcSize(new GUIContent("Mr. Coolio"));
        Vector2 valueSize = GUI.skin.label.CalcSize(new GUIContent("Kamikaze"));

        GUILayoutOption nameOption = GUILayout.Width(nameSize.x);
        GUILayoutOption valueOption = GUILayout.Width(valueSize.x);

        GUILayout.Label("Player stats", guiTitleStyle);

        scrollPositionStats = GUILayout.BeginScrollView(scrollPositionStats);
        GUIStyle label = new GUIStyle(GUI.skin.label);
        label.alignment = TextAnchor.UpperCenter;

        GUIStyle colorName = new GUIStyle(GUI.skin.label);
        colorName.alignment = TextAnchor.UpperRight;

        GUILayout.BeginHorizontal();
        GUILayout.Label("Player", nameOption);
        GUILayout.Label("Sessions", label, valueOption);
        GUILayout.Label("LvlTime", label, valueOption);
        GUILayout.Label("PlayTime", label, valueOption);
        GUILayout.Label("Wins", label, valueOption);
        GUILayout.Label("Victims", label, valueOption);
        GUILayout.Label("Kamikaze", label, valueOption);
        GUILayout.EndHorizontal();

        // Each row's values use the shared colorName style, whose text color is set to that
        // player's wall color before the row is drawn; times are rounded to whole seconds.
        foreach (PlayerData player in NetworkManager.Instance.Players)
        {
            colorName.normal.textColor = player.WallColor;
            GUILayout.BeginHorizontal();
            GUILayout.Label(player.PlayerName, nameOption);
            GUILayout.Label(player.Stats.SessionCount.ToString(), colorName, valueOption);
            GUILayout.Label(Mathf.RoundToInt(player.Stats.LevelTime) + "s", colorName, valueOption);
            GUILayout.Label(Mathf.RoundToInt(player.Stats.PlayTime) + "s", colorName, valueOption);
            GUILayout.Label(player.Stats.Wins.ToString(), colorName, valueOption);
            GUILayout.Label(player.Stats.WallVictims.ToString(), colorName, valueOption);
            GUILayout.Label(player.Stats.KamikazeCrashs.ToString(), colorName, valueOption);
            GUILayout.EndHorizontal();
        }

        GUILayout.EndScrollView();
    }

    /// <summary>
    /// Draws the multiplayer configuration.
    /// </summary>
    private void DrawMultiplayerConfiguration()
    {
        int index = 0;

        GUILayout.BeginHorizontal();
        // The team to remove is only remembered here and deleted after the loop, because removing
        // from GameData.Teams inside its foreach would break the enumeration.
        int? removeIndex = null;
        GUIContent guiContent = new GUIContent("Mr. Coolio");
        Vector2 minSize = GUI.skin.textField.CalcSize(guiContent);
        GUILayoutOption widthOption = GUILayout.Width(minSize.x);
        GUILayoutOption heightOption = GUILayout.Height(minSize.y);
        GUILayoutOption controlButtonWidth = GUILayout.Width(20);
        foreach (TeamData team in GameData.Teams)
        {
            GUILayout.BeginVertical();
            GUILayout.BeginHorizontal();

            // Renaming is allowed when the first member is user controlled; a team with no members
            // shows a fixed label.
            bool teamMayChangeName = team.TeamMembers.Count > 0
                && team.TeamMembers[0] != null
                && team.TeamMembers[0].IsUserControlled;
            if (teamMayChangeName)
            {
                // The text field returns its current text on each pass; RenameTeam sends RPCs only
                // when that text differs from the stored name.
                RenameTeam(team, GUILayout.TextField(team.TeamName, widthOption));
            }
            else
            {
                GUILayout.Label(team.TeamName, widthOption, heightOption);
            }
            // Taken together, clients see the remove button only on empty teams, while the server
            // sees it on every team.
            if (!teamMayChangeName
                || Network.isServer)
            {
                if (team.TeamMembers.Count == 0
                    || Network.isServer)
                {
                    if (GUILayout.Button("-", controlButtonWidth))
                    {
                        removeIndex = index;
                    }
                }
            }

            GUILayout.EndHorizontal();
            bool playerIsIn = false;
            foreach (PlayerData member in team.TeamMembers)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(member.PlayerName, widthOption);
                DrawColorButton(member.WallColor, 20);
                // Marks the team holding the local player, which gets Leave instead of Join.
                playerIsIn = playerIsIn || member.IsUserControlled;
                GUILayout.EndHorizontal();
            }
            // Join and Leave are hidden while a round runs, and a team accepts new members only
            // while it has fewer than 5.
            if (isServerReady)
            {
                if (playerIsIn)
                {
                    if (GUILayout.Button("Leave", widthOption))
                    {
                        // The Team field is set both here and again inside JoinTeam.
                        PlayerSelfData.Team = null;
                        JoinTeam(null, PlayerSelfData);
                    }
                }
                else if (team.TeamMembers.Count < 5)
                {
                    if (GUILayout.Button("Join", widthOption))
                    {
                        PlayerSelfData.Team = team;
                        JoinTeam(team, PlayerSelfData);
                    }
                }
            }

            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
            index++;
        }
        // At most 4 teams: the + button shows while fewer exist, and the new team is named from
        // the count. Example: with 2 teams the next one is called Team 3.
        if (isServerReady
            && index < 4)
        {
            if (GUILayout.Button("+", controlButtonWidth))
            {
                CreateTeam(string.Format("Team {0}", index + 1));
            }
            if (index == 0)
            {
                GUILayout.Label("Click + to create first team!");
            }
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.FlexibleSpace();

        // Only one status message is shown, in this priority: round running, waiting for others,
        // waiting for this player, then team requirements. All but the round statistics line
        // blink.
        if (!isServerReady)
        {
            if (blink)
            {
                GUILayout.Label("Game is currently being played - please wait a few moments to join...");
            }
            GUILayout.Label(string.Format("Active teams: {0}, Players alive: {1}, Time played: {2}s", teamsWithPlayers, totalPlayerCount, Mathf.RoundToInt(timePlaying)));
        }
        else if (isServerWaiting)
        {
            if (blink)
            {
                GUILayout.Label("Waiting for other players to hit [P]lay...");
            }
        }
        else if (isWaitingForMyPlay)
        {
            if (blink)
            {
                GUILayout.Label("Please hit [P]lay to start Multiplayer Game!");
            }
        }
        else if (blink)
        {
            if (!isInTeam)
            {
                GUILayout.Label("You need to join a team to play in multiplayer mode!");
            }
            else if (GameData.Instance.Teams.Count < 2
                     && !NetworkManager.Instance.isStandaloneServerWithTestMode)
            {
                GUILayout.Label("There must be at least 2 teams for a multiplayer session!");
            }
        }
        string usersOnlineLabelString = string.Format("Users online: {0}", NetworkManager.Instance.PlayerCount);
        // The name list is built with a trailing separator that Substring removes; this runs only
        // when there is at least one player, so the string ends with the two characters being cut.
        // Example: "A, B, " becomes "A, B".
        if (NetworkManager.Instance.Players.Count > 0)
        {
            string playersString = "";
            foreach (PlayerData player in NetworkManager.Instance.Players)
            {
                playersString = playersString + player.PlayerName + ", ";
            }
            playersString = playersString.Substring(0, playersString.Length - 2);
            usersOnlineLabelString = string.Format("{0} ({1})", usersOnlineLabelString, playersString);
            GUIStyle user = new GUIStyle(GUI.skin.label);
            user.wordWrap = true;
            GUILayout.Label(usersOnlineLabelString, user);

            GUILayout.Space(10);
        }

        // Deletes the team chosen with the remove button during this pass.
        if (removeIndex != null)
        {
            DeleteTeam(GameData.Teams[(int)removeIndex]);
        }
    }

    /// <summary>
    /// Creates the team.
    /// </summary>
    /// <param name="teamName">Team name.</param>
    private void CreateTeam(string teamName)
    {
        // A new TeamData supplies a fresh unique ID; the team is then added locally and on the
        // other peers under that ID, so all peers refer to it the same way.
        TeamData newTeamData = new TeamData(teamName);
        RPCCreateTeam(newTeamData.UniqueID, newTeamData.TeamName);
        networkView.RPC("RPCCreateTeam", RPCMode.Others, newTeamData.UniqueID, newTeamData.TeamName);
    }

    /// <summary>
    /// RPC callback for Team creation on all.
    /// </summary>
    /// <param name="teamID">Team identifier.</param>
    /// <param name="teamName">Team name.</param>
    [RPC]
    public void RPCCreateTeam(string teamID, string teamName)
    {
        TeamData newTeamData = new TeamData(teamID, teamName);
        GameData.Teams.Add(newTeamData);
    }

    /// <summary>
    /// Deletes the team.
    /// </summary>
    /// <param name="team">Team.</param>
    private void DeleteTeam(TeamData team)
    {
        RPCDeleteTeam(team.UniqueID);
        // Applied locally first, then on the others. Once no team remains, buffered RPCs of this
        // object's group are removed so peers joining later do not receive earlier team changes.
        networkView.RPC("RPCDeleteTeam", RPCMode.Others, team.UniqueID);

        // if last team was deleted: reset message buffer
        if (GameData.Teams.Count == 0)
        {
            Network.RemoveRPCsInGroup(networkView.group);
        }
    }

    /// <summary>
    /// RPC callback for team delete.
    /// </summary>
    /// <param name="teamID">Team ID.</param>
    [RPC]
    public void RPCDeleteTeam(string teamID)
    {
        int? index = null;
        // Removes only the first team with the ID; an unknown ID leaves the list unchanged.
        for (int i = 0; i < GameData.Teams.Count; i++)
        {
            if (GameData.Teams[i].UniqueID.Equals(teamID))
            {
                index = i;
                break;
            }
        }
        if (index != null)
        {
            GameData.Teams.RemoveAt((int)index);
        }
    }

    /// <summary>
    /// Renames a team.
    /// </summary>
    /// <param name="team">Team.</param>
    /// <param name="newName">New name.</param>
    private void RenameTeam(TeamData team, string newName)
    {
        // Skipping unchanged names keeps the text field, which returns its text on every pass,
        // from sending an RPC on each GUI pass.
        if (!team.TeamName.Equals(newName))
        {
            RPCRenameTeam(team.UniqueID, newName);
            networkView.RPC("RPCRenameTeam", RPCMode.Others, team.UniqueID, newName);
        }
    }

    /// <summary>
    /// RPC callback for team rename to all.
    /// </summary>
    /// <param name="teamID">Team identifier.</param>
    /// <param name="newName">New name.</param>
    [RPC]
    public void RPCRenameTeam(string teamID, string newName)
    {
        // Renames every team with the ID; an unknown ID changes nothing.
        foreach (TeamData team in GameData.Teams)
        {
            if (team.UniqueID.Equals(teamID))
            {
                team.TeamName = newName;
            }
        }
    }

    /// <summary>
    /// Joins the team.
    /// </summary>
    /// <param name="team">Team.</param>
    /// <param name="member">Member.</param>
    public void JoinTeam(TeamData team, PlayerData member)
    {
        string teamID;

        // A null team means leaving: isInTeam and the local player's Team are cleared. These local
        // fields track the local player whatever member is passed.
        if (team == null)
        {
            teamID = "";
            isInTeam = false;
            GameData.Instance.PlayerSelfData.Team = null;
        }
        else
        {
            teamID = team.UniqueID;
            isInTeam = true;
            GameData.Instance.PlayerSelfData.Team = team;
        }
        // Applied locally, then sent to the other peers with the player ID as a string.
        RPCJoinTeam(teamID, member.UniqueID.ToString());
        networkView.RPC("RPCJoinTeam", RPCMode.Others, teamID, member.UniqueID.ToString());
    }

    /// <summary>
    /// RPC callback for joining player to team and 
    /// RPC callback for leaving player and all other participants.
    /// </summary>
    /// <param name="teamID">Team ID.</param>
    /// <param name="playerID">Player ID.</param>
    [RPC]
    public void RPCJoinTeam(string teamID, string playerID)
    {
        // One pass over all teams: the target team gains the player and every other team loses it,
        // so a join also moves the player out of a previous team.
        foreach (TeamData team in GameData.Teams)
        {
            if (team.UniqueID.Equals(teamID))
            {
                bool alreadyTeamMember = false;
                foreach (PlayerData teamMember in team.TeamMembers)
                {
                    // Checks every member without stopping, so a player already in the team is not
                    // added twice.
                    alreadyTeamMember |= teamMember.UniqueID.Equals(playerID);
                }
                if (!alreadyTeamMember)
                {
                    // The local record is used when the ID is the local player's; otherwise the
                    // player is looked up in the network player list.
                    PlayerData playerJoining = PlayerSelfData;
                    if (!PlayerSelfData.UniqueID.Equals(playerID))
                    {
                        playerJoining = NetworkManager.Instance.GetPlayer(playerID);
                    }
                    team.TeamMembers.Add(playerJoining);
                    playerJoining.Team = team;
                }
                else
                {
                    // A repeated join ends the whole pass, so teams later in the list are not
                    // checked for removal.
                    return; // no join, because player is team member
                }
            }
            else
            {
                // Without a break, the last matching index is kept, and only that one entry is
                // removed.
                int? index = null;
                for (int i = 0; i < team.TeamMembers.Count; i++)
                {
                    if (team.TeamMembers[i].UniqueID.Equals(playerID))
                    {
                        index = i;
                    }
                }
                if (index != null)
                {
                    team.TeamMembers.RemoveAt((int)index);
                }
            }
        }
    }

    /// <summary>
    /// Shows the host list.
    /// </summary>
    private void ShowHostList()
    {
        // Reads the host list already received from the master server.
        HostData[] data = MasterServer.PollHostList();

        // With no hosts, Polling is shown until NetworkManager reports a timeout, then a request
        // to retry.
        if (data.Length == 0)
        {
            // only if no message
            if (!NetworkManager.Instance.IsPollingTimedOut)
            {
                GUILayout.Label("Polling...");
            }
            else
            {
                GUILayout.Label("No hosts found - please retry!");
            }
        }
        else if (data.Length == 1)
        {
            string commentBuildVersion = NetworkManager.Instance.mpGameComment;
            string commentHostServerVersion = data[0].comment;
            // With exactly one host, a matching version comment connects at once without a button;
            // a mismatch only shows both versions.
            if (commentHostServerVersion.Equals(commentBuildVersion))
            {
                Connect(data[0]);
            }
            else
            {
                string msg = string.Format("Server currently running is for version {0}, this build is for {1}!",
                    commentHostServerVersion,
                    commentBuildVersion);
                GUILayout.Label(msg);
                msg = string.Format("Please get version {0} of OBVATO's Unity Mulitplayer TRaceON to play!",
                    commentHostServerVersion);
                GUILayout.Label(msg);
            }
        }
        else
        {
            string commentBuildVersion = NetworkManager.Instance.mpGameComment;
            foreach (HostData cur in data)
            {
                string commentHostServerVersion = cur.comment;
                // Each row shows the game name followed by connected and limit counts; for
                // example, a game with 3 of 8 players shows its name and then 3 / 8.
                string hostServerName = cur.gameName + " " + cur.connectedPlayers + " / " + cur.playerLimit;
                // Hosts for other versions are listed as text only, without a Connect button.
                if (!commentHostServerVersion.Equals(commentBuildVersion))
                {
                    string msg = string.Format("{0} - is for {1}, but this build is for {2}!",
                        hostServerName,
                        commentHostServerVersion,
                        commentBuildVersion);
                    GUILayout.Label(msg);
                }
                else
                {
                    // active host
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(hostServerName);

                    GUILayout.Space(5);

                    GUILayout.Label(cur.comment);
                    GUILayout.Space(5);

                    GUILayout.Label(cur.useNat ? "NAT" : "direct");
                    GUILayout.Space(5);

                    GUILayout.FlexibleSpace();

                    // With FilterNATHosts on, only NAT hosts get a Connect button; the others show
                    // NAT disabled.
                    if (!NetworkManager.Instance.FilterNATHosts || cur.useNat)
                    {
                        if (GUILayout.Button("Connect"))
                        {
                            Connect(cur);
                        }
                    }
                    else
                    {
                        GUILayout.Label("NAT disabled");
                    }
                    GUILayout.EndHorizontal();
                }
            }
        }
    }

    /// <summary>
    /// Connect the specified hostData.
    /// </summary>
    /// <param name="hostData">Host data.</param>
    private void Connect(HostData hostData)
    {
        // NAT punchthrough is used exactly when the host registered with it.
        Network.useNat = hostData.useNat;
        if (Network.useNat)
        {
            log.Info("Using Nat punchthrough to connect to host");
        }
        else
        {
            log.Info("Connecting directly to host");
        }
        Network.Connect(hostData.ip, hostData.port);
        simpleChat.showChat = true;

        // Ending the request hides the host list in DrawConfigurationMultiPlayer, and the chat
        // window opened just before lets the player talk once connected.
        NetworkManager.Instance.RequestingHostList = false;
    }
}
