/*
 * Runs one match level as a scene-wide singleton: it chooses team and player limits from the game
 * type, hands out wall colours, names and the user's own cycle, and spawns teams either locally
 * (SpawnTeams) or over the network (SpawnTeamsNetwork with its Init/Finish RPCs). Both spawn paths
 * end in StartGameLevel, which starts the engines and the CheckGameOver loop; that loop ends the
 * match and loads the startup scene. Bullet time is a four-phase sequence: the server, or an
 * offline game, drives it, and Update eases Time.timeScale between the phases. OnGUI draws the
 * system message, the user's velocity and a team status panel that sizes itself from the previous
 * frame's measurements.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[RequireComponent (typeof (NetworkView))]
public class LevelStatus : MonoBehaviour 
{
	private static readonly JCsLogger log = new JCsLogger(typeof(LevelStatus));
	
	/// <summary>
	/// Set in Awake, so the last LevelStatus to wake becomes Instance; StartGameLevel re-runs Awake
	/// and sets it again.
	/// </summary>
	private static LevelStatus instance = null;
	
	public static LevelStatus Instance
	{
		get
		{
			return instance;
		}
	}
	
	public int maxPlayersPerTeam = 3;
	
	public int maxTeams = 2;
	
	public float spawnTimeCycle = 0.6f;
	
	public float pauseAfterTeamSpawn = 0.8f;
	
	public bool disableHUD;
	
	public bool isInstantPlay;
	
	public List<CycleParameters> playersList = new List<CycleParameters>(8);
	
	public string systemMessage;
	
	public MainConfig mainConfiguration;
		
	public Camera cameraMain;
	public Camera cameraMap;
	public Camera cameraCutScene;
	public Camera cameraBlack;
	public Camera cameraOverview;
	public Camera cameraJump;
	
	public Transform[] teamSpawnPoints;
	
	public PowerUp[] powerUps;
	
	public Transform spawnBackgroundSound;
	public Transform teamPrefab;
	public Transform teamSinglePrefab;
	
	public TRaceONTeam[] teams;
	
	public CycleParameters[] players;
	
	public Color[] wallColors;
	/// <summary>
	/// Parallel to wallColors, one flag per colour; Awake reallocates it on each run, so all
	/// colours start free again.
	/// </summary>
	public bool[] wallColorsInUse;
	
	public string[] playerNames = new string[]{"Troff", "Tron", "Unity", "MCP", "MS-DOS", "Excel", "Word", "AntiVir", "Ozone", "Cubase", "Logic", "Wavelab"};
	/// <summary>
	/// Next index into playerNames for PullName; wraps to 0 once it reaches the array length.
	/// </summary>
	public int namePointer; 
	
	public string[] teamNames = new string[]{"Good guys", "Bad Guys", "Others", "Homes"};
	public int teamNamePointer; 
	
	private bool gamePlaying;
	
	private float timeLevelStarted;
	
	public Transform player;
	
	public GUISkin mySkin;
	
	private float systemMessageTime;
	
	/// <summary>
	/// Size of the stats panel used by OnGUI at the start of a frame; OnGUI recomputes both during
	/// the frame, so each frame is laid out with the previous frame's size.
	/// </summary>
	private float width = 200f;
	private float height = 230f;
	
	public float nativeVerticalResolution = 800f;
	
	public float bulletTimeScale = 0.2f;
	
	public float bulletTimeDurationSeconds = 5f;
	
	public float bulletTimeFadeInOutTime = 0.3f;
	
	public bool isTestLevel;
	
	/// <summary>
	/// True from the start of the fade-in until RPCClientEndBulletTime; Update only adjusts
	/// Time.timeScale while it is set.
	/// </summary>
	private bool bulletTime;
	
	private bool bulletTimeFadeOut;
	
	private float bulletTimeStartedTime;
	
	/// <summary>
	/// Only ever grows, so player labels keep one common width and the View buttons stay aligned
	/// between frames.
	/// </summary>
	private float labelWidth;

	/// <summary>
	/// Hands out names in a cycle: with 12 names, the 12th call returns index 11 and resets the
	/// pointer, so the 13th call repeats the first name.
	/// </summary>
	public string PullName()
	{
		string result = playerNames[namePointer++];
		if (namePointer >= playerNames.Length) 
		{
			namePointer = 0;
		}
		return result;
	}
	
	public string PullTeamName()
	{
		string result = teamNames[teamNamePointer++];
		if (teamNamePointer >= teamNames.Length) 
		{
			teamNamePointer = 0;
		}
		return result;
	}
	
	/// <summary>
	/// Uses real time, so the lowered timeScale during bullet time does not shorten the measured
	/// match length.
	/// </summary>
	public float TimePlaying
    {
		get
        {
			return Time.realtimeSinceStartup - timeLevelStarted;
		}
	}
	
	/// <summary>
	/// Also called again from StartGameLevel, so every step here must tolerate a second run on an
	/// already set-up level.
	/// </summary>
	void Awake()
	{	
		instance = this;
		
		// Camera-Activation
		if (GameData.Instance.IsStandaloneServer)
		{
			// A standalone server shows only the overview camera, and only if configured to;
			// clients always start on the main camera.
			cameraOverview.gameObject.active = NetworkManager.Instance.isStandaloneServerWithCamera;
			cameraMain.gameObject.active = false;
		}
		else
		{
			cameraOverview.gameObject.active = false;
			cameraMain.gameObject.active = true;
		}
		
		// Only the first run finds MainConfig and sets the limits; once mainConfiguration is set,
		// later runs skip the switch and keep the limits.
		if (mainConfiguration == null)
		{
			mainConfiguration = (MainConfig) FindObjectOfType(typeof(MainConfig));
			mainConfiguration.isInGame = true;

			switch (mainConfiguration.selectedGameType)
			{
				case MainConfig.GameType.Tutorial:
					maxPlayersPerTeam = 1;
					maxTeams = 1;
					break;
				case MainConfig.GameType.Practice:
					maxPlayersPerTeam = GameData.Instance.TeamSize;
					maxTeams = GameData.Instance.TeamCount;
					break;
				case MainConfig.GameType.SinglePlayer:
					maxPlayersPerTeam = 1;
					maxTeams = 2;
					break;
				case MainConfig.GameType.Multiplayer:
					// Multiplayer returns from Awake here, before any colour or player setup; the
					// network spawn RPCs provide that later.
					return;
			}
		}
		
		if (GameData.Instance.IsStandaloneServer)
		{
			CameraMainActivation(false);
			return;
		}
		
		// Multiplayer: Skip that stuff, will be spawned later on the network	
		if (mainConfiguration.selectedGameType == MainConfig.GameType.Multiplayer)
			return;
		
		wallColorsInUse = new bool[wallColors.Length];
		int colorPointer = 0;

		// Merges the inspector array into playersList only while the list is shorter, so a second
		// Awake does not add the same cycles again.
		if (players != null && playersList.Count < players.Length) 
		{
			foreach (CycleParameters player in players) 
			{
				playersList.Add(player);
			}
		}
			
		foreach (CycleParameters player in playersList) 
		{
			// A colour with zero alpha and zero red counts as unassigned; such players get the
			// first free colour in wallColors order.
			if (player.PlayerData.WallColor.a == 0 && player.PlayerData.WallColor.r == 0) 
			{
				// Skips colours already taken; colorPointer only moves forward, so with slots 0
				// and 1 taken a player gets slot 2.
				for (; wallColorsInUse[colorPointer] == true; colorPointer++) 
				{
				}
				
				player.PlayerData.WallColor = wallColors[colorPointer];
				wallColorsInUse[colorPointer] = true;
			}	
		}
		
		// Define self player if not defined already
		if(player == null && playersList.Count > 0)
		{
			// Picks the cycle at index maxPlayersPerTeam-1 as the user's own, e.g. index 0 when
			// there is one player per team.
			DefinePlayer(playersList[maxPlayersPerTeam-1]);
		}
		
		if (player != null)
		{
			GameData.Instance.PlayerSelfData = ((CycleParameters)player.GetComponent(typeof(CycleParameters))).PlayerData;
		}

		// Test levels start immediately without spawning; StartGameLevel clears isTestLevel before
		// it calls Awake, which stops this from recursing.
		if (isTestLevel)
		{
			StartGameLevel();
		}
	}
	
	/// <summary>
	/// Makes the given cycle the user's: copies name and wall colour from MainConfig when present,
	/// marks it user controlled and points both follow cameras at its cameraReference.
	/// </summary>
	public void DefinePlayer(CycleParameters playerParams)
	{
		log.Debug("Defining player...");
		
		player = playerParams.transform;
		
		if(mainConfiguration != null)
		{
			playerParams.PlayerData.PlayerName = mainConfiguration.PlayerSelfData.PlayerName;
			playerParams.PlayerData.WallColor = mainConfiguration.PlayerSelfData.WallColor;
			playerParams.name = string.Format("Cycle: {0}", playerParams.PlayerData.PlayerName);
		}
		else
		{
			playerParams.name = "Player";
		}
		
		playerParams.PlayerData.IsUserControlled = true;
		
		// Tell the camera that it has to follow us
		((SmoothFollowSide)cameraMain.GetComponent(typeof(SmoothFollowSide))).target = playerParams.cameraReference;
		((SmoothFollowMap)cameraMap.GetComponent(typeof(SmoothFollowMap))).target = playerParams.cameraReference;
		
		log.Debug("... player fully defined!");
	}

	public void AddPlayer(CycleParameters player)
	{
		playersList.Add(player);
	}
	
	/// <summary>
	/// In instant play this skips the network group, team spawning and the spawn sound.
	/// </summary>
	void Start () 
	{
		if (isInstantPlay)
			return;

		// Teams and players are member of a group named correspondingly to the network group of the LevelStatus.
		networkView.group = NetworkManager.Instance.CurrentLevelGroup;
			
		// Teams are not spawned yet
		if ((teams == null) || (teams.Length == 0))
		{
			// Not multiplayer? Spawn teams
			if (mainConfiguration.selectedGameType != MainConfig.GameType.Multiplayer)
			{
				// Only single-machine games spawn here; in multiplayer, SpawnTeamsNetwork fills
				// teams and its RPCs start the level.
				StartCoroutine(SpawnTeams());
			}
		}
			
		// Start spawn sound
		SoundManager.Instance.Play((AudioSource)spawnBackgroundSound.GetComponent(typeof(AudioSource)));
	}

	public bool IsBulletTime
	{
		get
		{
			return bulletTime;
		}
	}
	
	/// <summary>
	/// Offline runs the sequence locally and a client asks the server for it; on a standalone
	/// server this call does nothing.
	/// </summary>
	public void StartBulletTime()
	{	
		if (!GameData.Instance.IsNetworkActive)
		{
			// Offline
			StartCoroutine(RPCServerStartBulletTime());
		}
		else if (!GameData.Instance.IsStandaloneServer)
		{
			// Online as client
			networkView.RPC("RPCServerStartBulletTime", RPCMode.Server);
		}	
	}
	
	/// <summary>
	/// Runs the four phases in order: fade in, full slow motion, fade out, back to normal. The
	/// server broadcasts each phase to all and pushes cycle positions so clients resync; offline it
	/// calls the handlers directly. WaitForSeconds counts scaled time, so these waits last longer
	/// in real seconds while timeScale is lowered.
	/// </summary>
	[RPC]
	public IEnumerator RPCServerStartBulletTime()
	{
		// Start bullet time
		if (GameData.Instance.IsStandaloneServer)
		{
			networkView.RPC("RPCClientStartBulletTime", RPCMode.All);
			UpdateCyclePositions();
		}
		else
		{
			RPCClientStartBulletTime();
		}
		yield return new WaitForSeconds(bulletTimeFadeInOutTime);
		
		// Now bullettime is active
		if (GameData.Instance.IsStandaloneServer)
		{
			networkView.RPC("RPCClientStartBulletTimeActive", RPCMode.All);
			UpdateCyclePositions();
		}
		else
		{
			RPCClientStartBulletTimeActive();
		}
		yield return new WaitForSeconds(bulletTimeDurationSeconds);
		
		// Start to leave bullet time
		
		if (GameData.Instance.IsStandaloneServer)
		{
			networkView.RPC("RPCClientStartBulletTimeEnd", RPCMode.All);
			UpdateCyclePositions();
		}
		else
		{
			RPCClientStartBulletTimeEnd();
		}
		yield return new WaitForSeconds(bulletTimeFadeInOutTime);
		
		// Now bullet time is over
		if (GameData.Instance.IsStandaloneServer)
		{
			networkView.RPC("RPCClientEndBulletTime", RPCMode.All);
			UpdateCyclePositions();
		}
		else
		{
			RPCClientEndBulletTime();
		}
	}
	
	[RPC]
	public void RPCClientStartBulletTime()
	{
		log.Info("Starting bullet time");
		bulletTime = true;
		bulletTimeFadeOut = false;
		// Start point for Update's fade-in ramp, in real time because timeScale is about to
		// change.
		bulletTimeStartedTime = Time.realtimeSinceStartup;
	}
	
	[RPC]
	public void RPCClientStartBulletTimeActive()
	{
		log.Debug("Now bullet time is active");
		// Snaps to the target scale in case Update's ramp has not reached it yet.
		Time.timeScale = bulletTimeScale;
	}
	
	[RPC]
	public void RPCClientStartBulletTimeEnd()
	{
		log.Debug("Starting bullet time fade out");
		bulletTimeFadeOut = true;
		// Restarts the real-time clock so Update's fade-out ramp begins at the current moment.
		bulletTimeStartedTime = Time.realtimeSinceStartup;
	}
	
	[RPC]
	public void RPCClientEndBulletTime()
	{
		log.Info("Now bullet time is over");
		bulletTime = false;
		// Restores normal speed even if the fade-out ramp has not reached 1.
		Time.timeScale = 1.0f;
	}

		
	/// <summary>
	/// Skips destroyed cycles (null entries) while sending each cycle's position to the network.
	/// </summary>
	void UpdateCyclePositions()
	{
		foreach (CycleParameters player in playersList)
		{
			if (player != null)
			{
				player.moveCycleDigitally.SendPositionToNetwork();
			}
		}
	}
	
	/// <summary>
	/// Ramps timeScale linearly over bulletTimeFadeInOutTime real seconds. With scale 0.2 and fade
	/// 0.3, after 0.15 s the fade-in gives 1 - 0.15*0.8/0.3 = 0.6 and the fade-out gives 0.2 + 0.4
	/// = 0.6; Max and Min clamp the two ends.
	/// </summary>
	void Update () 
	{
		if (bulletTime)
		{	
			if (!bulletTimeFadeOut)
			{
		    	if (Time.timeScale > bulletTimeScale)
		    	{
		    		// Falling back to scale but not under
		    		float zeitVergangen = Time.realtimeSinceStartup-bulletTimeStartedTime;
		    		Time.timeScale = Mathf.Max(bulletTimeScale, 1f - zeitVergangen*(1f-bulletTimeScale)/bulletTimeFadeInOutTime);
		    	}
			}
			else
			{
		    	if (Time.timeScale < 1f)
		    	{
		    		// Rising to normal scale but not above
		    		float zeitVergangen = Time.realtimeSinceStartup-bulletTimeStartedTime;
		    		Time.timeScale = Mathf.Min(1f, bulletTimeScale + zeitVergangen*(1f-bulletTimeScale)/bulletTimeFadeInOutTime);
		    	}
			}
		}
	}
	
	/// <summary>
	/// Spawns teams one after another behind the black camera, waiting each frame until the current
	/// team's isSpawning is cleared before the next team starts, then starts the level.
	/// </summary>
	public IEnumerator SpawnTeams()
	{	
		// Deactivate cameras, switch to CutSceneCamera
		CameraMainActivation(false);
		CameraBlackActivation(true);
		
		// Sized by spawn points, but only Min(maxTeams, spawn points) entries are filled; with 3
		// points and maxTeams 2, teams[2] stays null.
		teams = new TRaceONTeam[teamSpawnPoints.Length];
		
		for (int i=0; i<Mathf.Min(maxTeams, teams.Length); i++)
		{
			Transform teamPrefab = this.teamPrefab;
			// In Practice and SinglePlayer, only the first team uses the single-player prefab.
			if (i == 0)
			{
				if ((mainConfiguration.selectedGameType == MainConfig.GameType.Practice) ||
					(mainConfiguration.selectedGameType == MainConfig.GameType.SinglePlayer))
				{
					teamPrefab = this.teamSinglePrefab;
				}
			}
				
			Transform currentTeamGameObject = (Transform) Instantiate(teamPrefab, 
				teamSpawnPoints[i].position, teamSpawnPoints[i].rotation); 
				
			TRaceONTeam currentTeam = (TRaceONTeam) currentTeamGameObject.GetComponent(typeof(TRaceONTeam));
			currentTeam.TeamData.TeamName = PullTeamName();
			currentTeam.name = string.Format("Team: {0}", currentTeam.TeamData.TeamName);
			teams[i] = currentTeam;
			GameData.Instance.Teams.Add(currentTeam.TeamData);
			
			StartCoroutine(currentTeam.SpawnCycles(this));
			
			while (currentTeam.isSpawning)
			{
				yield return new WaitForEndOfFrame();
			}
		}
			
		CameraBlackActivation(false);
		CameraMainActivation(true);
		
		StartGameLevel();
	}
	
	/// <summary>
	/// Server-side counterpart of SpawnTeams: every client switches to the black camera, each team
	/// is network-instantiated in the level's group and told its index, and its cycles are spawned
	/// before the next team. The finish RPC then starts the level everywhere.
	/// </summary>
	public IEnumerator SpawnTeamsNetwork()
	{	
		// Prepare teams
		log.DebugFormat("Sending SpawnTeamsNetworkInit on {0}", networkView.group);
		networkView.RPC("SpawnTeamsNetworkInit", RPCMode.All);
		
		// The loop bound comes from teams as sized by SpawnTeamsNetworkInit from GameData.Teams.
		for (int i=0; i<teams.Length; i++)
		{
			Transform teamPrefab = this.teamPrefab;
	
			// Instantiate team
			Transform currentTeamGameObject = (Transform) Network.Instantiate(teamPrefab, 
				teamSpawnPoints[i].position, teamSpawnPoints[i].rotation, networkView.group); 

			// Tell team number		
			currentTeamGameObject.networkView.RPC("RPCPullTeamInformation", RPCMode.All, i);

			TRaceONTeam currentTeam = (TRaceONTeam) currentTeamGameObject.GetComponent(typeof(TRaceONTeam));
			// Set before the coroutine starts so the wait below holds until SpawnCyclesNetwork
			// clears it.
			currentTeam.isSpawning = true;
			
			StartCoroutine(currentTeam.SpawnCyclesNetwork(this, i));
			
			while (currentTeam.isSpawning)
			{
				yield return new WaitForEndOfFrame();
			}
		}

		networkView.RPC("SpawnTeamsNetworkFinish", RPCMode.All);
	}
	
	[RPC]
	public void SpawnTeamsNetworkInit()
	{
		log.DebugFormat("RPC-Call started: SpawnTeamsNetworkInit()");
		
		// Deactivate cameras, switch to CutSceneCamera
		CameraMainActivation(false);
		CameraBlackActivation(true);
		
		// Creates one empty slot per team known to GameData.
		teams = new TRaceONTeam[GameData.Instance.Teams.Count];
		
		log.DebugFormat("RPC-Call finished: SpawnTeamsNetworkInit()");
	}
	
	[RPC]
	public void SpawnTeamsNetworkFinish()
	{
		log.DebugFormat("RPC-Call started: SpawnTeamsNetworkFinish()");

		CameraBlackActivation(false);
		CameraMainActivation(true);
		
		StartGameLevel();		
		
		log.DebugFormat("RPC-Call finished: SpawnTeamsNetworkFinish()");
	}

	/// <summary>
	/// Shared start point for local, test and network games. Re-running Awake redoes camera, colour
	/// and player setup with the final players, then engines, level music, power-ups, start time
	/// and the game-over watch begin.
	/// </summary>
	public void StartGameLevel()
	{
		log.Info("StartGameLevel() started");
		
		isTestLevel = false;
		
		Awake();
		
		foreach (CycleParameters cyclePrm in playersList)
		{
			cyclePrm.StartEngine();
		}
		
		SoundManager.Instance.Play((AudioSource)transform.GetComponent(typeof(AudioSource)));
		SoundManager.Instance.Stop((AudioSource)spawnBackgroundSound.GetComponent(typeof(AudioSource)));
		
		foreach (PowerUp powerUp in FindObjectsOfType(typeof(PowerUp)))
		{
			powerUp.Activate();
		}
		
		// Game started
		gamePlaying = true;
		
		// Update time ...
		timeLevelStarted = Time.realtimeSinceStartup;
		// Started after gamePlaying is set to true, otherwise CheckGameOver's loop would exit at
		// once.
		StartCoroutine(CheckGameOver());
		
		log.Info("StartGameLevel() finished");
	}
	
	/// <summary>
	/// Polls every 0.5 s while gamePlaying. Offline the match ends when the main camera loses its
	/// follow target; a server counts living players per team; network clients just wait for
	/// RPCGameOver. Afterwards it clears offline teams, notifies MainConfig, drops the server's
	/// buffered RPCs and loads the startup scene.
	/// </summary>
	public IEnumerator CheckGameOver()
	{
		log.Info("CheckGameOver() started - checking if game is still playing...");
		
		while (gamePlaying)
		{
			if (!GameData.Instance.IsStandaloneServer && !GameData.Instance.IsNetworkActive)
			{	
				// Offline: Take target of cutscene camera to check for player activity
				gamePlaying = ((SmoothFollowSide) cameraMain.transform.GetComponent(typeof(SmoothFollowSide))).target != null;	
			}
			else if (GameData.Instance.IsStandaloneServer)
			{	
				log.Debug("CheckGameOver(): ... Server - how many cycles still in game?");
				
				int totalPlayers=0;
				int teamsWithPlayers=0;
				int currentTeamPlayers;
				
				// The last team seen with a living player; it is used only when exactly one such
				// team exists.
				TeamData surviver = null;
				foreach (TeamData team in GameData.Instance.Teams)
				{
					currentTeamPlayers=0;
					foreach (PlayerData player in team.TeamMembers)
					{
						if (player.IsAlive)
						{
							totalPlayers++;
							currentTeamPlayers++;
						}
					}
					if (currentTeamPlayers > 0)
					{
						teamsWithPlayers++;
						surviver = team;
					}
				}

				// Example: team A with 2 alive and team B with 0 gives teamsWithPlayers 1, so A
				// wins. Test mode on the server never declares a winner.
				if ((teamsWithPlayers == 1) && (!NetworkManager.Instance.isStandaloneServerWithTestMode))
				{
					// At last one team has players, other teams are out
					
					// Stop all cycles
					foreach (TRaceONTeam tTeam in teams)
					{
						foreach (CycleParameters endCP in tTeam.teamMembers)
						{
							if(endCP != null)
							{
								endCP.moveCycleDigitally.MakeInactive();
							}
						}
					}
					
					// Every member of the winning team gets a win, but only survivors get play
					// time added.
					foreach (PlayerData winner in surviver.TeamMembers)
					{
						winner.Stats.AddWin();
						if (winner.IsAlive)
						{
							winner.Stats.AddPlayTime(TimePlaying);
						}
					}
					
					foreach (TeamData team in GameData.Instance.Teams)
					{
						if (team != surviver)
						{
							foreach (PlayerData loser in team.TeamMembers)
							{
								loser.Stats.AddLose();
							}
						}
					}
					
					gamePlaying = false;
					
					ShowSystemMessage(string.Format("Team {0} won!", surviver.TeamName));
				}
				else if (teamsWithPlayers == 0)
				{
					// Everybody crashed
					
					gamePlaying = false;
					
					ShowSystemMessage("All teams crashed...");
				}
		
				if (!gamePlaying)
				{
					StartCoroutine(SendGameOverToPlayers());
					// Longer than the 5 s wait inside SendGameOverToPlayers, so its RPCs and stats
					// upload start before the level is unloaded.
					yield return new WaitForSeconds(5.5f);
				}
				
				log.DebugFormat("teamsWithPlayers = {0}, total players = {1}", teamsWithPlayers, totalPlayers);
				// Also sent on the final pass, so clients get the closing counts.
				MainConfig.Instance.networkView.RPC("RPCUpdateCurrentGameStats", RPCMode.Others, teamsWithPlayers, totalPlayers, TimePlaying);
			}
			
			log.Debug("CheckGameOver(): ... checked - now waiting!");
			yield return new WaitForSeconds(0.5f);
		}
		
		// Offline teams belong to this match only; the multiplayer lobby lists GameData.Teams.
		if (!GameData.Instance.IsNetworkActive)
		{
			GameData.Instance.Teams.Clear();
		}
		
		if(mainConfiguration != null)
		{
			// Tell main config that game has finished
			mainConfiguration.GameFinished();
		}
		
		if (GameData.Instance.IsStandaloneServer)
		{
			// Clears buffered RPCs for this level's group so clients joining later do not replay
			// this match's spawn calls.
			Network.RemoveRPCsInGroup (networkView.group);
			log.Debug("Removed buffered RPCs");
		}
		
		// Go to main menu scene
		Application.LoadLevel("Startup");
		
		log.Info("CheckGameOver() finished - that means: GAME OVER, loading startup level!");
	}

	/// <summary>
	/// Adds the match time to every player's level time, then after 5 s stops client games, marks
	/// the server as no longer playing (buffered, so late joiners see it) and uploads stats.
	/// </summary>
	public IEnumerator SendGameOverToPlayers()
	{	
		foreach (TeamData team in GameData.Instance.Teams)
		{
			foreach (PlayerData player in team.TeamMembers)
			{
				player.Stats.AddLevelTime(TimePlaying);
			}
		}
		
		yield return new WaitForSeconds(5.0f);
			
		// Dismiss further spawning
		networkView.RPC("RPCGameOver", RPCMode.Others);
		
		// Set server inactive
		mainConfiguration.networkView.RPC("RPCIsServerPlaying", RPCMode.AllBuffered, false);
		
		// Sending stats to db
		NetworkManager.Instance.UpdatePlayerStats();
	}
	
	// And off with singles...
	[RPC]
	public void RPCGameOver()
	{
		gamePlaying = false;
	}
	
	[RPC]
	public void RPCCameraMainActivation(bool doActivate)
	{
		log.DebugFormat("RPC-Call started: RPCCameraMainActivation(doActivate={0})", doActivate);
		CameraMainActivation(doActivate);
		log.DebugFormat("RPC-Call finished: RPCCameraMainActivation(doActivate={0})", doActivate);
	}
	
	/// <summary>
	/// The AND forces false on a standalone server, so the server never turns on this camera; the
	/// AudioListener is switched with it.
	/// </summary>
	public void CameraMainActivation(bool doActivate)
	{
		doActivate &= !GameData.Instance.IsStandaloneServer;
		log.DebugFormat("CameraMainActivation({0})", doActivate);
		cameraMain.gameObject.active = doActivate;
		
		((AudioListener) cameraMain.GetComponent(typeof(AudioListener))).enabled = doActivate;
	}
	
	public void CameraJumpActivation(bool doActivate)
	{
		doActivate &= !GameData.Instance.IsStandaloneServer;
		log.DebugFormat("CameraJumpActivation({0})", doActivate);
		cameraJump.gameObject.active = doActivate;
	
		((AudioListener) cameraJump.GetComponent(typeof(AudioListener))).enabled = doActivate;
	}
		
	[RPC]
	public void RPCCameraBlackActivation (bool doActivate) 
	{
		log.DebugFormat("RPC-Call started: RPCCameraBlackActivation(doActivate={0})", doActivate);
		CameraBlackActivation(doActivate);
		log.DebugFormat("RPC-Call finished: RPCCameraBlackActivation(doActivate={0})", doActivate);
	}
	
	/// <summary>
	/// Same server rule as the main camera; used as the black screen while teams spawn.
	/// </summary>
	public void CameraBlackActivation (bool doActivate) 
	{
		doActivate &= !GameData.Instance.IsStandaloneServer;
		log.DebugFormat("CameraBlackActivation({0})", doActivate);
		cameraBlack.gameObject.active = doActivate;
		((AudioListener) cameraBlack.GetComponent(typeof(AudioListener))).enabled = doActivate;
	}
	
	/// <summary>
	/// OnGUI hides the message 4.5 s of real time after this call; it is also sent as a chat game
	/// message.
	/// </summary>
	public void ShowSystemMessage(string msg)
	{
		systemMessage = msg;
		systemMessageTime = Time.realtimeSinceStartup;
		
		SimpleChat.Instance.SendGameMessage(msg);
	}
	
	/// <summary>
	/// Nothing is drawn before the level starts, after the game ends, on a standalone server or
	/// with the HUD disabled.
	/// </summary>
	void OnGUI () 
	{
		if (!gamePlaying || GameData.Instance.IsStandaloneServer || disableHUD)
		{
			return;
		}
		
		log.DebugFormat("START LevelStatus.OnGUI {0}", gameObject.name);
		
		GUI.skin = mySkin;
		
		// System message
		if (systemMessage != null)
		{
			GUIStyle style = new GUIStyle(GUI.skin.box);
			style.font = GUI.skin.FindStyle("systemmessagefont").font;
			Rect rectSystemMessage =new Rect(Screen.width/2-300, Screen.height-50, 600, 35);
			GUI.Box(rectSystemMessage, systemMessage, style);
		
			// Remove after some seconds
			if (Time.realtimeSinceStartup - systemMessageTime > 4.5f)
			{
				systemMessage = null;
			}
		}
		
		// Get player's velocity and display it
		if (GameData.Instance.PlayerSelfData.IsAlive)
		{
			RenderVelocity();
		}
		

		// Tutorial shows only the message and velocity, with no stats panel.
		if (MainConfig.Instance.selectedGameType == MainConfig.GameType.Tutorial)
		{
			return;
		}
		
		// Counts living players on every team other than the user's; zero means the user has won.
		int enemiesAlive = 0;
		foreach (TeamData team in GameData.Instance.Teams)
		{
			if (!GameData.Instance.PlayerSelfData.Team.Equals(team))
			{
				foreach (PlayerData player in team.TeamMembers)
				{
					if (player.IsAlive)
					{
						enemiesAlive++;
					}
				}
			}
		}
		
		// Uses width and height measured on the previous frame.
		Rect rectStats = new Rect(10, 10, width, height);
		GUI.BeginGroup (rectStats);
		
		GUIStyle headerStyle = new GUIStyle(GUI.skin.box);
		headerStyle.font = GUI.skin.FindStyle("alive").font;
		headerStyle.normal.textColor = GUI.skin.FindStyle("alive").normal.textColor;
		
		Rect fieldRect = new Rect(0, 0, width, height);
		GUI.Box(fieldRect, "Game-Stats", headerStyle);
		
		Rect statRect = new Rect(10, 30, width-20, height-40);
		
		GUILayout.BeginArea(statRect);
		GUILayout.BeginVertical();
		// Resets the running size: width grows to the widest row, height starts at 40 for the
		// header and padding and adds each row's height.
		width = 0;
		height = 40;
		// Tutorial has already returned, so this win banner appears only in SinglePlayer when no
		// enemy is alive.
		if (!(MainConfig.Instance.selectedGameType == MainConfig.GameType.Practice) && 
		    !(MainConfig.Instance.selectedGameType == MainConfig.GameType.Multiplayer) && 
		    enemiesAlive == 0)
		{
			GUILayout.Label("You WON!!! ", "alive");
			width = 100;
			height = 70;
		}
		else
		{
			// Once the user's cycle is dead, they may leave the main camera for the overview
			// camera.
			if (!GameData.Instance.PlayerSelfData.IsAlive && cameraMain.gameObject.active)
			{
				// Show overview button
				GUIContent overviewContent = new GUIContent("Overview");
				GUIStyle overviewButtonStyle = GUI.skin.button; 
				Vector2 overviewButtonSize = overviewButtonStyle.CalcSize(overviewContent);
				height += overviewButtonSize.y + overviewButtonStyle.margin.top + overviewButtonStyle.margin.bottom;
				if (GUILayout.Button("Overview")) 
				{
					cameraMain.gameObject.active = false;
					cameraOverview.gameObject.active = true;
				}
			}
			
			foreach (TeamData team in GameData.Instance.Teams)
			{
				// Team
				GUIStyle teamHeaderStyle = new GUIStyle(GUI.skin.label); 
				teamHeaderStyle.font = GUI.skin.FindStyle("alive").font;
				GUIContent teamHeader = new GUIContent(string.Format("Team {0}", team.TeamName, teamHeaderStyle));
				Vector2 textSize = teamHeaderStyle.CalcSize(teamHeader);
				width = Mathf.Max(width, textSize.x + 20 + teamHeaderStyle.margin.left + teamHeaderStyle.margin.right);
				height += textSize.y + teamHeaderStyle.margin.top + teamHeaderStyle.margin.bottom;
				GUILayout.Label(teamHeader, teamHeaderStyle);
			
				// Player
				foreach (PlayerData player in team.TeamMembers)
				{
					// Player-Status
					GUIStyle labelStyle;
					GUIContent labelText;
					if (player.IsAlive)
					{
						labelStyle = new GUIStyle(GUI.skin.label); 
						labelStyle.font = GUI.skin.FindStyle("alive").font;
						labelStyle.normal.textColor = player.WallColor;
						labelText = new GUIContent(string.Format("{0}: Alive", player.PlayerName)); 
					}
					else
					{
						labelStyle = GUI.skin.FindStyle("dead");
						labelText = new GUIContent(string.Format("{0}: Dead", player.PlayerName));
					}
					GUILayout.BeginHorizontal();
					textSize = labelStyle.CalcSize(labelText);
					labelWidth = Mathf.Max(labelWidth, textSize.x);
					GUILayout.Label(labelText, labelStyle, GUILayout.Width(labelWidth));
					
					// While the user is dead, each living player not already followed gets a View
					// button that moves the main camera onto that cycle.
					if (player.IsAlive && !GameData.Instance.PlayerSelfData.IsAlive)
					{
						// Show player view switch
						SmoothFollowSide followSide = (SmoothFollowSide) cameraMain.GetComponent(typeof(SmoothFollowSide));
						Transform followedTransform = player.CycleParameters.cameraReference;
						if (followSide.target != followedTransform)
						{
							GUIContent buttonContent = new GUIContent("View");
							GUIStyle buttonStyle = GUI.skin.button; 
							Vector2 buttonSize = buttonStyle.CalcSize(buttonContent);
							if (GUILayout.Button(buttonContent))
							{
								cameraOverview.gameObject.active = false;
								cameraMain.gameObject.active = true;
								
								followSide.target = followedTransform;
								followSide.FarCameraScale();
							}
							// A row with a button is as wide as the label column plus the button,
							// including margins and 20 px padding for each.
							width = Mathf.Max(width, buttonSize.x + 20 + buttonStyle.margin.left + buttonStyle.margin.right + labelWidth + 20 + labelStyle.margin.left + labelStyle.margin.right);
							height += buttonSize.y + buttonStyle.margin.top + buttonStyle.margin.bottom;
						}
						else
						{
							width = Mathf.Max(width, labelWidth + 20 + labelStyle.margin.left + labelStyle.margin.right);
							height += textSize.y + labelStyle.margin.top + labelStyle.margin.bottom;
						}
					}
					else
					{
						width = Mathf.Max(width, labelWidth + 20 + labelStyle.margin.left + labelStyle.margin.right);
						height += textSize.y + labelStyle.margin.top + labelStyle.margin.bottom;
					}
						
					GUILayout.EndHorizontal();
				}
			}
		}
		GUILayout.EndVertical();
		GUILayout.EndArea();
		GUI.EndGroup();
		
		log.DebugFormat("END LevelStatus.OnGUI {0}", gameObject.name);
	}
	
	/// <summary>
	/// Draws the user's cycle speed with one decimal in the bottom-right corner, 10 px in from both
	/// edges, sized to the text.
	/// </summary>
	public void RenderVelocity()
	{
		MoveCycleDigitally moveCycleDigitally = (MoveCycleDigitally)player.GetComponent(typeof(MoveCycleDigitally));
		
		GUIContent textContent = new GUIContent(string.Format("Velocity: {0} m/s", moveCycleDigitally.CurrentVelocity.ToString("0.0")));
		GUIStyle labelStyle = new GUIStyle(GUI.skin.label);
		labelStyle.alignment = TextAnchor.LowerRight;
		Vector2 textSize = labelStyle.CalcSize(textContent);
		
		Rect rectVelocity = new Rect(Screen.width - 10 - textSize.x, Screen.height - 10 - textSize.y, textSize.x, textSize.y);
		GUI.Label(rectVelocity, textContent);
	}
}
