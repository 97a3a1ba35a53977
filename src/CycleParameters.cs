/*
 * Holds per-cycle identity: the PlayerData bound to a cycle, its team and level status, and
 * equality based on the player's unique ID. A copy without a MoveCycleDigitally sibling acts as a
 * single instance kept across scene loads. Cycles in a level get their player data and team
 * through RPCPullCycleInformation, which also registers them with LevelStatus.
 */
using System;
using UnityEngine;

[AddComponentMenu("TRaceON Cycles/Cycle Parameters")]
[RequireComponent(typeof(NetworkView))]
public class CycleParameters : MonoBehaviour
{
    PlayerData playerData;
    private static readonly JCsLogger log = new JCsLogger(typeof(CycleParameters));

    public bool isPlayer;
    public LevelStatus levelStatus;
    public Transform cameraReference;
    public TRaceONTeam team;
    public bool startImmediately;
    public MoveCycleDigitally moveCycleDigitally;
    public static CycleParameters instance;

    /// <summary>
    /// Lazily creates player data on first read, so Equals and GetHashCode never see null; when
    /// isPlayer is set, the new data is user-controlled and named "You".
    /// </summary>
    public PlayerData PlayerData
    {
        get
        {
            if (playerData == null)
            {
                playerData = new PlayerData();
                playerData.CycleParameters = this;

                if (isPlayer)
                {
                    playerData.IsUserControlled = true;
                    playerData.PlayerName = "You";
                }
            }
            return playerData;
        }
        set
        {
            playerData = value;
        }
    }

    void Awake()
    {
        moveCycleDigitally = (MoveCycleDigitally)transform.GetComponent(typeof(MoveCycleDigitally));
        // Without a MoveCycleDigitally this is the standalone instance: the first one is kept and
        // survives scene loads, and later ones destroy their GameObject.
        if (moveCycleDigitally == null)
        {
            if (instance != null && instance != this)
            {
                log.DebugFormat("Destroying duplicate {0}", name);
                Destroy(gameObject);
                return;
            }

            log.DebugFormat("Keeping {0}", name);

            instance = this;
            this.PlayerData.IsUserControlled = true;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            log.DebugFormat("Enabling {0}", name);
        }

        // The component is switched off after Awake, except on the duplicate path, which returns
        // early.
        if (enabled)
        {
            enabled = false;
        }
    }

    void Start()
    {
        if (levelStatus == null)
        {
            levelStatus = LevelStatus.Instance;
        }
    }

    public void StartEngine()
    {
        startImmediately = true;
        moveCycleDigitally.StartEngine();
    }

    [RPC]
    public void RPCPullCycleInformation(int teamID, int cycleID)
    {
        log.DebugFormat("RPC-Call started: RPCPullCycleInformation(teamID={0}, cycleID={1})", teamID, cycleID);

        // The team ID is checked against both the level's teams and the game data's teams, and the
        // cycle ID against that team's members. A null list or an out-of-range index turns the
        // call into a logged no-op.
        if (!IsValidIndex(LevelStatus.Instance.teams, teamID)
            || !IsValidIndex(GameData.Instance.Teams, teamID)
            || !IsValidIndex(GameData.Instance.Teams[teamID].TeamMembers, cycleID))
        {
            log.Warn(String.Format("Ignoring RPCPullCycleInformation with unknown teamID={0}, cycleID={1}", teamID, cycleID));
            return;
        }

        LevelStatus.Instance.AddPlayer(this);

        levelStatus = LevelStatus.Instance;

        team = LevelStatus.Instance.teams[teamID];
        PlayerData player = GameData.Instance.Teams[teamID].TeamMembers[cycleID];

        player.Stats.AddSession();

        // Assigns the field directly, replacing any data the getter created earlier, and links the
        // player back to this component.
        playerData = player;
        player.CycleParameters = this;

        name = String.Format("Cycle: {0}", player.PlayerName);
        team.teamMembers.Add(this);

        // Compared by reference: only the exact self-data object makes this the local player, and
        // all others are marked network-controlled.
        if (ReferenceEquals(player, MainConfig.Instance.PlayerSelfData))
        {
            log.DebugFormat("Defining self as player: {0}", player.PlayerName);
            levelStatus.DefinePlayer(this);
        }
        else
        {
            log.DebugFormat("Defining {0} as network player", player.PlayerName);
            playerData.IsNetworkControlled = true;
        }

        log.DebugFormat("RPC-Call finished: RPCPullCycleInformation(teamID={0}, cycleID={1})", teamID, cycleID);
    }

    private static bool IsValidIndex(System.Collections.ICollection items, int index)
    {
        return items != null && index >= 0 && index < items.Count;
    }

    /// <summary>
    /// Reads the field directly, so unlike Equals it does not create player data.
    /// </summary>
    public override string ToString()
    {
        return String.Format("{0} {1} [{2}]", playerData.PlayerName, playerData.IsUserControlled ? "uc" : "nuc", playerData.UniqueID);
    }

    /// <summary>
    /// Two components are equal when their players share a UniqueID, which is why GetHashCode
    /// hashes the same ID; reading PlayerData may create player data on either side.
    /// </summary>
    public override bool Equals(System.Object o)
    {
        return o is CycleParameters && ((CycleParameters)o).PlayerData.UniqueID.Equals(this.PlayerData.UniqueID);
    }

    public override int GetHashCode()
    {
        return this.PlayerData.UniqueID.GetHashCode();
    }
}
