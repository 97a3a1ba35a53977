using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Requires a NetworkView because every RPC below is sent through it, and Start assigns its group.
/// </summary>
[AddComponentMenu("TRaceON Cycles/Team")]
[RequireComponent(typeof(NetworkView))]
public class TRaceONTeam : MonoBehaviour
{
    /// <summary>
    /// A logger.
    /// </summary>
    private static readonly JCsLogger log = new JCsLogger(typeof(TRaceONTeam));

    /// <summary>
    /// Narrowed to 5 members, with additional capacity for lazy programming.
    /// </summary>
    public List<CycleParameters> teamMembers = new List<CycleParameters>(5);

    /// <summary>
    /// Backing field for TeamData. SpawnCyclesNetwork reads it directly, so RPCPullTeamInformation
    /// must have set it before that coroutine runs.
    /// </summary>
    private TeamData teamData;

    public Transform cyclePrefab;

    public Camera[] teamSpawnCameras;

    public bool isPlayersTeam;

    public bool isSpawning = true;

    public Transform[] teamSpawnPoints;

    private Camera teamSpawnCamera;

    /// <summary>
    /// Any negative value makes spawning use the last spawn points instead of the first ones.
    /// </summary>
    public int spawnOrder = +1;

    /// <summary>
    /// Stats for this team.
    /// </summary>
    public TeamData TeamData
    {
        get
        {
            // Lazily creates placeholder data so ToString, Equals and GetHashCode still work
            // before team data arrives from the host.
            if (teamData == null)
            {
                teamData = new TeamData("");
            }
            return teamData;
        }
        set
        {
            teamData = value;
        }
    }

    /// <summary>
    /// Set all cameras for the team as inactive.
    /// Disable not only the GameObject, but also Camera and AudioListener.
    /// </summary>
    private void Awake()
    {
        // Each camera in turn becomes the current spawn camera, because TeamCameraActivation only
        // acts on that field.
        foreach (Camera teamSpawnCamera in teamSpawnCameras)
        {
            this.teamSpawnCamera = teamSpawnCamera;
            TeamCameraActivation(false);
        }
    }

    private void Start()
    {
        // Set the NetworkView's group to the NetworkManager's CurrentLevelGroup
        networkView.group = NetworkManager.Instance.CurrentLevelGroup;

        // Turn this script off. It will later be re-enabled in the OnLevelWasLoaded of the NetworkManager
        if (enabled)
        {
            // The script stays disabled until the level is loaded. Coroutines started from outside
            // still run while it is disabled.
            enabled = false;
        }
    }

    /// <summary>
    /// Coroutine for spawning all cycles.
    /// </summary>
    /// <param name="levelStatus">The LevelStatus, to where cycles are added so that the total amount of collectables results from our cycles only.</param>
    public IEnumerator SpawnCycles(LevelStatus levelStatus)
    {
        // Either switch the camera once for the whole team or once per cycle
        bool switchPerCycle = UnityEngine.Random.RandomRange(0.0f, 10.0f) > 9.0f;

        // Switch camera and fire
        if (!switchPerCycle)
        {
            // One random camera covers the whole team. This path is taken about 90% of the time,
            // when the roll is 9 or below.
            teamSpawnCamera = teamSpawnCameras[UnityEngine.Random.Range(0, teamSpawnCameras.Length)];
            levelStatus.CameraBlackActivation(false);
            TeamCameraActivation(true);
        }

        int startIndex = 0;
        // The number of cycles is capped by both the spawn points and the level limit. For
        // example, 6 points and a limit of 4 give 4 cycles.
        int endIndex = Mathf.Min(teamSpawnPoints.Length, levelStatus.maxPlayersPerTeam);
        // Switch position on direction flip
        if (spawnOrder < 0)
        {
            // With a flipped order, the same count is taken from the end. With 6 points and 4
            // cycles, indices 2 to 5 are used.
            startIndex = teamSpawnPoints.Length - endIndex;
            endIndex = teamSpawnPoints.Length;
        }

        for (int j = startIndex; j < endIndex; j++)
        {
            // Switch camera and fire
            if (switchPerCycle)
            {
                teamSpawnCamera = teamSpawnCameras[UnityEngine.Random.Range(0, teamSpawnCameras.Length)];
                levelStatus.CameraBlackActivation(false);
                TeamCameraActivation(true);
            }

            // Instantiate the players cycle at the respective teams spawnpoint
            Transform newCycle = (Transform)Instantiate(cyclePrefab, teamSpawnPoints[j].position, teamSpawnPoints[j].rotation);
            CycleParameters parameters = (CycleParameters)newCycle.GetComponent(typeof(CycleParameters));
            levelStatus.AddPlayer(parameters);
            parameters.levelStatus = levelStatus;
            parameters.team = this;
            parameters.PlayerData.PlayerName = levelStatus.PullName();
            parameters.PlayerData.DifficultyLevel = GameData.Instance.DifficultyLevel;
            parameters.PlayerData.ProactiveLevel = GameData.Instance.ProactiveLevel;
            newCycle.name = "Cycle: " + parameters.PlayerData.PlayerName;

            teamMembers.Add(parameters);
            TeamData.TeamMembers.Add(parameters.PlayerData);
            parameters.PlayerData.Team = TeamData;

            // Fire a little effect
            ExplosionCamera eC = (ExplosionCamera)teamSpawnCamera.GetComponent(typeof(ExplosionCamera));
            // The effect runs on whichever camera is current, so the camera must be chosen before
            // this point.
            eC.ExplodeSelf();

            yield return new WaitForSeconds(levelStatus.spawnTimeCycle);

            if (switchPerCycle)
            {
                TeamCameraActivation(false);
            }
        }

        if (!switchPerCycle)
        {
            TeamCameraActivation(false);
        }

        // The black camera comes back on before the pause, so the screen covers the gap between
        // teams.
        levelStatus.CameraBlackActivation(true);

        yield return new WaitForSeconds(levelStatus.pauseAfterTeamSpawn);

        isSpawning = false;
        foreach (Camera teamSpawnCamera in teamSpawnCameras)
        {
            // The cameras are destroyed only after the pause. TeamCameraActivation cannot be used
            // on them after this.
            Destroy(teamSpawnCamera.gameObject);
        }
    }

    /// <summary>
    /// Coroutine for spawning all cycles.
    /// </summary>
    /// <param name="levelStatus">The LevelStatus, to where cycles are added so that the total amount of collectables results from our cycles only.</param>
    public IEnumerator SpawnCyclesNetwork(LevelStatus levelStatus, int teamID)
    {
        // Either switch the camera once for the whole team or once per cycle
        bool switchPerCycle = UnityEngine.Random.RandomRange(0.0f, 10.0f) > 9.0f;

        // Switch camera and fire
        int cameraIndex = 0;
        if (!switchPerCycle)
        {
            // Only the index is sent, so every peer needs the same ordering of teamSpawnCameras.
            cameraIndex = UnityEngine.Random.Range(0, teamSpawnCameras.Length);
            levelStatus.networkView.RPC("RPCCameraBlackActivation", RPCMode.All, false);
            networkView.RPC("RPCTeamCameraActivation", RPCMode.All, true, cameraIndex);
        }

        int startIndex = 0;
        // The cycle count comes from the host's team data, not from levelStatus.maxPlayersPerTeam.
        // If it is larger than the number of spawn points, indexing them throws.
        int endIndex = teamData.TeamMembers.Count;
        // Switch position on direction flip
        if (spawnOrder < 0)
        {
            startIndex = teamSpawnPoints.Length - endIndex;
            endIndex = teamSpawnPoints.Length;
        }

        for (int j = startIndex; j < endIndex; j++)
        {
            // Switch camera and fire
            if (switchPerCycle)
            {
                cameraIndex = UnityEngine.Random.Range(0, teamSpawnCameras.Length);
                levelStatus.networkView.RPC("RPCCameraBlackActivation", RPCMode.All, false);
                networkView.RPC("RPCTeamCameraActivation", RPCMode.All, true, cameraIndex);
            }

            // Instantiate the players cycle at the respective teams spawnpoint
            Transform newCycle = (Transform)Network.Instantiate(cyclePrefab, teamSpawnPoints[j].position, teamSpawnPoints[j].rotation, networkView.group);
            // The member index is relative to startIndex, so it stays between 0 and count-1 in
            // either spawn order.
            newCycle.networkView.RPC("RPCPullCycleInformation", RPCMode.All, teamID, j-startIndex);

            // Fire a little effect
            networkView.RPC("RPCCameraSpawnEffect", RPCMode.All);

            yield return new WaitForSeconds(levelStatus.spawnTimeCycle);

            if (switchPerCycle)
            {
                // The camera index is resent so every peer turns off the same camera it turned on.
                networkView.RPC("RPCTeamCameraActivation", RPCMode.All, false, cameraIndex);
            }
        }

        if (!switchPerCycle)
        {
            networkView.RPC("RPCTeamCameraActivation", RPCMode.All, false, cameraIndex);
        }

        levelStatus.networkView.RPC("RPCCameraBlackActivation", RPCMode.All, true);

        yield return new WaitForSeconds(levelStatus.pauseAfterTeamSpawn);

        // isSpawning is cleared and the cameras destroyed through an RPC, so every peer does it at
        // the same point.
        networkView.RPC("RPCFinishSpawning", RPCMode.All);
    }

    /// <summary>
    /// Call the new cameras for this team.
    /// </summary>
    [RPC]
    public void RPCTeamCameraActivation(bool doActivate, int cameraIndex)
    {
        log.DebugFormat("RPC-Call started: {0}(doActivate={1}, cameraIndex={2})", "RPCTeamCameraActivation", doActivate, cameraIndex);

        // Reselecting the camera here keeps teamSpawnCamera in step on each peer for the later
        // RPCCameraSpawnEffect.
        teamSpawnCamera = teamSpawnCameras[cameraIndex];
        TeamCameraActivation(doActivate);

        log.DebugFormat("RPC-Call finished: {0}(doActivate={1}, cameraIndex={2})", "RPCTeamCameraActivation", doActivate, cameraIndex);
    }

    [RPC]
    public void RPCCameraSpawnEffect()
    {
        log.DebugFormat("RPC-Call started: {0}()", "RPCCameraSpawnEffect");

        ExplosionCamera eC = (ExplosionCamera)teamSpawnCamera.GetComponent(typeof(ExplosionCamera));
        eC.ExplodeSelf();

        log.DebugFormat("RPC-Call finished: {0}()", "RPCCameraSpawnEffect");
    }

    /// <summary>
    /// Disable/Enable the team camera, its AudioListener, and, of course, its GameObject itself.
    /// </summary>
    /// <param name="doActivate">Activate or deactivate?</param>
    public void TeamCameraActivation(bool doActivate)
    {
        // A standalone server never turns a camera on, so it cannot take over display or audio.
        // Deactivation always goes through.
        doActivate &= !GameData.Instance.IsStandaloneServer;

        log.DebugFormat("TeamCameraActivation({0}), {1}", doActivate, teamSpawnCamera.gameObject.name);

        teamSpawnCamera.gameObject.active = doActivate;
        teamSpawnCamera.enabled = doActivate;
        ((AudioListener)teamSpawnCamera.GetComponent(typeof(AudioListener))).enabled = doActivate;
    }

    [RPC]
    public void RPCFinishSpawning()
    {
        log.DebugFormat("RPC-Call started: {0}()", "RPCFinishSpawning");
        isSpawning = false;
        foreach (Camera teamSpawnCamera in teamSpawnCameras)
        {
            Destroy(teamSpawnCamera.gameObject);
        }
        log.DebugFormat("RPC-Call finished: {0}()", "RPCFinishSpawning");
    }

    /// <summary>
    /// Pull team information from the GameData.
    /// </summary>
    /// <param name="teamID">The teamID to look up in the GameData.Instance.Teams dictionary.</param>
    [RPC]
    public void RPCPullTeamInformation(int teamID)
    {
        log.DebugFormat("RPC-Call started: {0}(teamID={1})", "RPCPullTeamInformation", teamID);

        // This registers the team under the host's id, overwriting any earlier entry with that id.
        LevelStatus.Instance.teams[teamID] = this;

        TeamData tD = GameData.Instance.Teams[teamID];
        teamData = tD;
        name = string.Format("Team: {0}", tD.TeamName);

        log.DebugFormat("RPC-Call finished: {0}(teamID={1})", "RPCPullTeamInformation", teamID);
    }

    /// <summary>
    /// Return string representation of this.
    /// </summary>
    /// <returns>String representation of this.</returns>
    public override string ToString()
    {
        return TeamData.TeamName + " [" + TeamData.UniqueID + "]";
    }

    /// <summary>
    /// Return true if this instance of a TRaceONTeam is the same as another instance. All we need to check is the TeamData UniqueID.
    /// </summary>
    /// <param name="o">Another instance of a TRaceONTeam to compare against.</param>
    /// <returns>True if the TRaceONTeam instances are the same.</returns>
    public override bool Equals(object o)
    {
        // Equality depends only on UniqueID. Two teams that still hold placeholder data compare as
        // equal.
        return o is TRaceONTeam && ((TRaceONTeam)o).TeamData.UniqueID.Equals(TeamData.UniqueID);
    }

    /// <summary>
    /// Return the hashcode from the TeamData UniqueID.
    /// </summary>
    /// <returns>The hashcode from the TeamData UniqueID.</returns>
    public override int GetHashCode()
    {
        // This matches Equals, so teams used as dictionary keys follow UniqueID. If the team data
        // is replaced, the hash changes.
        return TeamData.UniqueID.GetHashCode();
    }
}
