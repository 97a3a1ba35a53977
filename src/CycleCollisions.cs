/*
 * Handles what happens when a cycle's trigger touches another collider: power-ups are collected,
 * while walls, other cycles, the cycle's own projectiles and other geometry end its run.
 * OnTriggerEnter picks who acts based on network role. A standalone server runs the outcome
 * locally and mirrors it to other peers through RPCCycleCrashed or RPCPowerUpCollected, an offline
 * game runs it locally, and a networked client waits for the server's RPC. CycleCrashed then
 * updates the player's alive flag and stats, reports a message, removes the cycle's walls and
 * destroys it. On non-server instances it also spawns the explosion and drives the camera effect.
 */
using System;

using UnityEngine;

[RequireComponent(typeof(NetworkView), typeof(MoveCycleDigitally), typeof(CycleParameters))]
[AddComponentMenu("TRaceON Cycles/Cycle Collisions")]

public class CycleCollisions : MonoBehaviour
{
    private static readonly JCsLogger log = new JCsLogger(typeof(CycleCollisions));

    /// <summary>
    /// Prefab spawned at the cycle's position when it crashes; it is not instantiated on a
    /// standalone server.
    /// </summary>
    public Transform explosion;
    /// <summary>
    /// Overwritten in CycleCrashed with the level's main camera before it is used.
    /// </summary>
    public Transform activeCamera;
    MoveCycleDigitally moveCycleDigitally;
    CycleParameters cycleParameters;

    /// <summary>
    /// Caches the sibling components that RequireComponent guarantees on this GameObject.
    /// </summary>
    void Awake()
    {
        moveCycleDigitally = (MoveCycleDigitally)GetComponent(typeof(MoveCycleDigitally));
        cycleParameters = (CycleParameters)GetComponent(typeof(CycleParameters));
    }

    void Start()
    {
        // Places this cycle's network messages in the current level's group.
        networkView.group = NetworkManager.Instance.CurrentLevelGroup;
    }

    void OnTriggerEnter(Collider collider)
    {
        // Anything that is neither a power-up nor a power-up collision object counts as a possible
        // crash; a collider with PowerUpCollision but no PowerUp falls through both branches and
        // does nothing.
        if (collider.GetComponent(typeof(PowerUp)) == null && collider.GetComponent(typeof(PowerUpCollision)) == null)
        {
            if (collider.GetComponent(typeof(Projectile)) != null)
            {
                Projectile projectile = (Projectile)collider.GetComponent(typeof(Projectile));
                // Only projectiles fired by this cycle's own player go on to crash it here; a
                // projectile owned by anyone else makes this handler return.
                if (!ReferenceEquals(projectile.Owner, cycleParameters.PlayerData))
                {
                    return;
                }
            }

            if (GameData.Instance.IsStandaloneServer)
            {
                // The position is sent before the crash RPC so other peers see the cycle where it
                // actually crashed.
                moveCycleDigitally.SendPositionToNetwork();
                networkView.RPC("RPCCycleCrashed", RPCMode.Others, collider.networkView.viewID);
                CycleCrashed(collider);
            }
            else
            {
                // A networked client does nothing here; its crash arrives later through
                // RPCCycleCrashed from the server.
                if (!GameData.Instance.IsNetworkActive)
                {
                    CycleCrashed(collider);
                }
            }
        }

        if (collider.GetComponent(typeof(PowerUp)) != null)
        {
            if (GameData.Instance.IsStandaloneServer)
            {
                networkView.RPC("RPCPowerUpCollected", RPCMode.Others, collider.networkView.viewID);
                PowerUpCollected(collider);
            }
            else
            {
                if (!GameData.Instance.IsNetworkActive)
                {
                    PowerUpCollected(collider);
                }
            }
        }
    }

    /// <summary>
    /// Runs on peers when the server reports a collection; the view ID is resolved back to the
    /// power-up's collider so the same PowerUpCollected path runs as on the server.
    /// </summary>
    [RPC]
    public void RPCPowerUpCollected(NetworkViewID viewID)
    {
        NetworkView networkView = NetworkView.Find(viewID);
        PowerUpCollected(networkView.collider);
    }

    public void PowerUpCollected(Collider collider)
    {
        PowerUp powerUp = (PowerUp)collider.GetComponent(typeof(PowerUp));
        cycleParameters.PlayerData.AddPowerUp(powerUp.powerUpType);
        log.DebugFormat("{0} collected {1}", cycleParameters.PlayerData.PlayerName, powerUp.powerUpType);
        powerUp.OnPowerUpCollected();
    }

    /// <summary>
    /// Peer-side mirror of a server crash, resolving the view ID to the collider that was hit.
    /// </summary>
    [RPC]
    public void RPCCycleCrashed(NetworkViewID viewID)
    {
        NetworkView networkView = NetworkView.Find(viewID);
        CycleCrashed(networkView.collider);
    }

    public void CycleCrashed(Collider collider)
    {
        log.Debug("CycleCollisions: Collision detected");

        string message = null;
        WallTimer wt = (WallTimer)collider.GetComponent(typeof(WallTimer));
        MoveCycleDigitally otherCycle = (MoveCycleDigitally)collider.GetComponent(typeof(MoveCycleDigitally));
        Projectile projectile = (Projectile)collider.GetComponent(typeof(Projectile));

        // Touching one's own current or previous wall segment is ignored and nothing is changed;
        // older walls of the same player fall through and count as a suicide below.
        if (wt != null && wt.ownerPlayer.Equals(cycleParameters.PlayerData) && (wt.Equals(wt.owner.CurrentWallTimer) || wt.Equals(wt.owner.PreviousWallTimer)))
        {
            message = String.Format("Ignoring {0} colliding with current wall after {1} seconds", wt.ownerPlayer.PlayerName, Time.timeSinceLevelLoad.ToString("0"));
            log.Warn(message);
            return;
        }

        cycleParameters.PlayerData.IsAlive = false;
        cycleParameters.PlayerData.Stats.AddPlayTime(LevelStatus.Instance.TimePlaying);

        string ownerName;

        // Cases are tested in order, so a collider carrying a WallTimer is scored as a wall even
        // if it also has a cycle or projectile component.
        if (wt != null)
        {
            ownerName = wt.ownerPlayer.PlayerName;
            if (wt.ownerPlayer.Equals(cycleParameters.PlayerData))
            {
                message = String.Format("{0} crashed into his own wall after riding for {1} seconds", cycleParameters.PlayerData.PlayerName, Time.timeSinceLevelLoad.ToString("0"));
                cycleParameters.PlayerData.Stats.AddSuicide();
            }
            else
            {
                // The wall's owner is credited with a victim only while still alive.
                if (wt.ownerPlayer.IsAlive)
                {
                    wt.ownerPlayer.Stats.AddWallVictim();
                }
                message = String.Format("{0} crashed into wall of {1} after riding for {2} seconds", cycleParameters.PlayerData.PlayerName, ownerName, Time.timeSinceLevelLoad.ToString("0"));
            }
        }
        else if (otherCycle != null)
        {
            cycleParameters.PlayerData.Stats.AddKamikazeCrash();
            message = String.Format("{0} crashed right into {1} after riding for {2} seconds", cycleParameters.PlayerData.PlayerName, collider.gameObject.name, Time.timeSinceLevelLoad.ToString("0"));
        }
        else if (projectile != null)
        {
            cycleParameters.PlayerData.Stats.AddShotSelf();
            message = String.Format("{0} shot himself (trying to shoot someone else ;-) ) after riding for {1} seconds", cycleParameters.PlayerData.PlayerName, Time.timeSinceLevelLoad.ToString("0"));
        }
        else
        {
            cycleParameters.PlayerData.Stats.AddNoRespectCrash();
            message = String.Format("Poor {0} did not respect the arena walls after riding for {1} seconds", cycleParameters.PlayerData.PlayerName, Time.timeSinceLevelLoad.ToString("0"));
        }

        log.Info(message);

        // Networked clients log the message but do not show it on screen.
        if (GameData.Instance.IsStandaloneServer || !GameData.Instance.IsNetworkActive)
        {
            cycleParameters.levelStatus.ShowSystemMessage(message);
        }

        moveCycleDigitally.RemoveWalls(true, false);

        // Unity's Destroy takes effect at the end of the frame, so the code below can still read
        // this transform and cycleParameters.
        Destroy(gameObject);

        if (!GameData.Instance.IsStandaloneServer)
        {
            activeCamera = cycleParameters.levelStatus.cameraMain.transform;

            Transform newExplosion = (Transform)Instantiate(explosion, transform.position, transform.rotation);

            ExplosionCamera ec = (ExplosionCamera)activeCamera.GetComponent(typeof(ExplosionCamera));
            SmoothFollowSide sfs = (SmoothFollowSide)activeCamera.GetComponent(typeof(SmoothFollowSide));

            if (!cycleParameters.PlayerData.IsUserControlled)
            {
                // With no camera target there is no reference point for distance, so sound and
                // shake tuning are skipped; the explosion has already been spawned.
                if (sfs.target == null)
                {
                    return;
                }

                float distance = Vector3.Distance(sfs.target.transform.position, newExplosion.transform.position);
                // Volume falls off with distance, clamped to 0.01–0.8: 30 units gives 20/30.1 ≈
                // 0.66, and 400 units gives about 0.05. The added 0.1 keeps the divisor above
                // zero.
                float volume = Mathf.Clamp(20 / (distance + 0.1f), 0.01f, 0.8f);
                AudioSource audioSource = (AudioSource)newExplosion.GetComponent(typeof(AudioSource));
                audioSource.volume = volume;
                audioSource.pitch = UnityEngine.Random.Range(0.8f, 1.2f);

                float factor;
                // Beyond 50 units the effect shrinks toward 0.35 (400 units gives 200/400.1 ≈
                // 0.5); within 50 it grows above 1 (30 units gives 40/30.1 ≈ 1.33), capped at 1.5.
                if (distance > 50)
                {
                    factor = Mathf.Clamp(200 / (distance + 0.1f), 0.35f, 1.0f);
                }
                else
                {
                    factor = Mathf.Clamp(40 / (distance + 0.1f), 1.0f, 1.5f);
                }

                ec.ExplodeOpponent(factor);

                log.DebugFormat("Distance to explosion {0}, using sound factor {1}, effect factor {2}", distance, volume, factor);
            }
            else
            {
                // When the user's own cycle explodes, the camera is retargeted to follow the
                // explosion.
                ec.ExplodeSelf();

                SmoothFollowSide sfsNew = (SmoothFollowSide)activeCamera.GetComponent(typeof(SmoothFollowSide));
                sfsNew.target = newExplosion;
                sfsNew.ExplosionCameraScale();
            }
        }
    }
}
