using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The main class for Cycles.
/// Tasks:
/// - The Cycle constantly moves forward at the speed defined by currentVelocity.
/// - In almost the same pace, new walls are created and the old ones extended. (See: CreateNewWallObject() and UpdateWallSize())
/// - Gets keyboard input by the player (only for the player's own cycle, see CheckTurnKeys())
/// - Gets network input (Method RPCTurn())
/// - Handles networking
/// NOTE: Don't be confused by directions. Negative go left, positive right.
/// </summary>
[RequireComponent(typeof(NetworkView))]
[RequireComponent(typeof(CycleParameters))]
[AddComponentMenu("TRaceON Cycles/MoveCycleDigitally")]
public class MoveCycleDigitally : MonoBehaviour
{
    private static readonly JCsLogger log = new JCsLogger(typeof(MoveCycleDigitally));

    public Transform referenceObject;
    public Transform wallObject;
    public Transform wallJointObject;
    public Transform projectile;
    
    public AudioSource jumpSound;
    public AudioSource smokeSound;
    public ParticleEmitter smokeGenerator;

    private float currentVelocity;
    public bool needsInitialization = true;
    public float standardGameVelocity = 40;
    public float speedUpAmount = 20.0f;
    public float speedUpTime = 4.0f;
    public float slowDownAmount = 15.0f;
    public float slowDownTime = 5.0f;

    public float jumpImpulse = 15.0f;
    public float jumpSlowDown = 10.0f;
    public float gravity = 10.0f;
    public float smokeDuration = 10.0f;

    private float currentVelocityUp = 0.0f;
    private float origY;
    private float dirX = 0.0f;
    private float dirZ = 0.5f;
    private bool needsTurnUpdate;
    private CycleParameters cycleParameters;
    private AudioSource engineSound;
    private float originalPitch;    // Temporary storage of Pitch, used for speed changes.
    private float engineSoundVolume;
    private CycleAI myCycleAI;   // If this cycle is AI controlled, then it contains its AI routine.
    private Transform currentWallObject;
    private Transform currentWallJointObject;
    private Vector3 lastPosition = Vector3.zero;

    // Performance, avoids retrieving properties from framework
    private WallTimer previousWallTimer = null;

    public float CurrentVelocity
    {
        get { return currentVelocity; }
    }

    public WallTimer PreviousWallTimer
    {
        get { return previousWallTimer; }
    }

    public WallTimer CurrentWallTimer
    {
        get { return currentWallTimer; }
    }

    private WallTimer currentWallTimer = null;
    private WallTimer currentWallJointTimer = null;
    private List<WallTimer> myWalls = new List<WallTimer>(10);
    private List<WallTimer> myWallJoints = new List<WallTimer>(10);

    // Performance, avoids retrieving properties from framework
    private Transform myTransform = null;
    private Transform wallTransform = null;
    private Transform referenceTransform = null;
    private int wallSegmentID = 0;
    private float pivotReferenceDistance;

    /// <summary>
    /// Caches components and transforms once, so the per-frame code avoids repeated lookups.
    /// referenceObject must be assigned in the inspector; every wall length is measured to it.
    /// </summary>
    private void Awake()
    {
        engineSound = (AudioSource)GetComponent(typeof(AudioSource));
        myCycleAI = (CycleAI)GetComponent(typeof(CycleAI));
        cycleParameters = (CycleParameters)GetComponent(typeof(CycleParameters));

        myTransform = transform;
        referenceTransform = referenceObject.transform;

        // Measure the distance between the pivot and the reference point to determine when to create a new wall
        pivotReferenceDistance = Vector3.Distance(Vector3.zero, referenceObject.transform.localPosition);
        log.DebugFormat("Pivot-WallReferenceDistance = {0}", pivotReferenceDistance);
    }

    private void Start()
    {
        // Puts this view's messages in the current level's network group. Networked walls and
        // projectiles are created in the same group.
        networkView.group = NetworkManager.Instance.CurrentLevelGroup;

        if (cycleParameters.startImmediately)
        {
            StartEngine();
        }

        // AI and remote engines get a random pitch from 0.97 to 1.03, so several engines don't
        // sound the same. The local player's pitch keeps its default.
        if (!cycleParameters.PlayerData.IsUserControlled)   // Do not change pitch on player's own cycle
        {
            engineSound.pitch = Random.Range(0.97f, 1.03f);
        }
        // Ground height. A jump ends when the cycle drops below it, and landing snaps the cycle
        // back to it.
        origY = myTransform.position.y;
    }

    /// <summary>
    /// Major initialization for a match start
    /// </summary>
    public void StartEngine()
    {
        cycleParameters.PlayerData.IsAlive = true;
        cycleParameters.PlayerData.Stats.PlayTimeAdded = false;

        currentVelocity = standardGameVelocity;
        SoundManager.Instance.Play(engineSound);
        // Update only runs while enabled, so this is what starts the cycle moving.
        enabled = true;

        if(GameData.Instance.IsStandaloneServer)
        {
            // Only the standalone server broadcasts positions at a fixed interval.
            StartCoroutine(UpdatePositions());
        }
    }

    public IEnumerator UpdatePositions()
    {
        // Coroutines keep running on a disabled component, so the loop tests enabled itself and
        // ends after MakeInactive.
        while (enabled)
        {
            SendPositionToNetwork();
			yield return new WaitForSeconds(NetworkManager.Instance.positionUpdateDelaySeconds);
        }
    }

    /// <summary>
    /// Temporarily deactivates this cycle (stops engine sound, the cycle etc.)
    /// Is used when the player dies but doesn't complete game over.
    /// </summary>
    public void MakeInactive()
    {
        currentVelocity = 0.0f;
        SoundManager.Instance.Stop(engineSound);
        enabled = false;

        if (GameData.Instance.IsStandaloneServer)   // Cycle is also "inactive" on server until round restarts
        {
            // Clients reach MakeInactive through RPCMakeInactive. There IsStandaloneServer is
            // false, so the relay does not bounce back.
            networkView.RPC("RPCMakeInactive", RPCMode.Others);
        }
    }

    [RPC]
    public void RPCMakeInactive()
    {
        MakeInactive();
    }

    private void Update()
    {
        // Reset every frame. It stays true until ConfigureCreatedWallObject clears
        // needsInitialization, so the first wall is retried each frame. After that only a Turn
        // later in this frame sets it.
        needsTurnUpdate = needsInitialization;

        // Move the Cycle (falling and forwards)
        float movementUp = currentVelocityUp * Time.deltaTime;
        float movementForward = currentVelocity * Time.deltaTime;
        // Translate works in local space, so forward is the cycle's local z after any turns.
        myTransform.Translate(0, movementUp, movementForward);

        // Falling on server
        if (myTransform.position.y < origY)
        {
            // RPCJumpLanded snaps y back to origY, so this runs once per jump. Clients get the
            // landing, the exact position, then a new wall segment.
            if (GameData.Instance.IsStandaloneServer)
            {
                log.DebugFormat("Jump landed on server...");
                RPCJumpLanded();
                networkView.RPC("RPCJumpLanded", RPCMode.Others);
                networkView.RPC("RPCHandlePosUpdate", RPCMode.Others, myTransform.position);

                // Starts a new wall segment, because the jump ended the previous one without
                // creating a new one.
                networkView.RPC("RPCHandleTurn", RPCMode.Others, referenceTransform.position, referenceTransform.rotation, true, myTransform.position);
                RPCHandleTurn(referenceTransform.position, referenceTransform.rotation, true, myTransform.position);
            }
            else if (!GameData.Instance.IsNetworkActive)
            {
                // "Online fall" is done on the server, so only handle landing here for a local game.
                RPCJumpLanded();
                RPCHandleTurn(referenceTransform.position, referenceTransform.rotation, true, myTransform.position);
            }
        }

        // Calculate gravity
        if (currentVelocityUp != 0)
        {
            // Non-zero currentVelocityUp marks the cycle as airborne for the turn and power-up
            // checks. With jumpImpulse 15 and gravity 10 the rise lasts 1.5 s, and the cycle is
            // back at origY after about 3 s.
            currentVelocityUp -= gravity * Time.deltaTime;
            if (currentVelocity == 0)
            {
                currentVelocity = -0.00001f;
            }
        }

        // Handle controls
        if (cycleParameters.PlayerData.IsUserControlled)
        {
            // Only the local player's cycle reads the keyboard. Network-controlled cycles move
            // only by messages, and the rest are steered by CycleAI.
            CheckTurnKeys();
            CheckPowerUpKeys();
        }
        else if (!cycleParameters.PlayerData.IsNetworkControlled)
        {
            HandleAI();
        }

        // Update walls
        UpdateWallSize();
        // Runs before HandleTurn, so the old wall is stretched to the turn point before a new one
        // starts there.
        if (needsTurnUpdate)
        {
            HandleTurn(referenceTransform.position, referenceTransform.rotation, true, myTransform.position);
        }
    }

    /// <summary>
    /// Handle falling stuff on landing.
    /// </summary>
    [RPC]
    public void RPCJumpLanded()
    {
        // Landing restores standard speed. This also cancels the jump slow-down and any running
        // speed change.
        currentVelocity = standardGameVelocity;
        currentVelocityUp = 0;
        // Moves by the difference, so only y changes and x and z are kept.
        myTransform.Translate(0, origY - myTransform.position.y, 0);

        // Reset jump camera
        if (GameData.Instance.PlayerSelfData.Equals(cycleParameters.PlayerData))
        {
            ((SmoothJumpCam)LevelStatus.Instance.cameraJump.GetComponent(typeof(SmoothJumpCam))).Done();

            // Restore previous levels of sounds
            AudioSource source = (AudioSource)LevelStatus.Instance.GetComponent(typeof(AudioSource));
            // Restores the volumes saved in RPCJump. Only the own cycle changed them.
            source.volume = SoundManager.Instance.musicVolume;
            engineSound.volume = engineSoundVolume;
        }
    }

    private void HandleAI()
    {
        if (myCycleAI != null)
        {
            // A cycle without CycleAI does not steer on its own.
            myCycleAI.HandleAI(this);
        }
    }

    /// <summary>
    /// Handle input.
    /// </summary>
    private void CheckTurnKeys()
    {
        if (currentVelocityUp != 0) // No turning when falling.
            return;

        // Both arrows pressed in the same frame cancel out, and no turn is made.
        if (Input.GetKeyDown("left") && Input.GetKeyDown("right"))
        {
        }
        else if (Input.GetKeyDown("left")) // Note: Also left arrow
        {
            // In a network game the cycle turns only when the server echoes RPCTurn back, so every
            // peer turns at the server's position. SendTurnToNetwork does nothing offline.
            if (!GameData.Instance.IsNetworkActive)
                Turn(-1);
            SendTurnToNetwork(-1);                   
        }
        else if (Input.GetKeyDown("right"))
        {
            if (!GameData.Instance.IsNetworkActive)
                Turn(1);
            SendTurnToNetwork(1);
        }
    }

    public void SendTurnToNetwork(int direction)
    {
        if (GameData.Instance.IsNetworkActive)
        {
            Vector3 pos = transform.position;

            // The client's position travels with the turn, so the server turns the cycle where the
            // key was pressed.
            networkView.RPC("RPCTurn", RPCMode.Server, pos, direction);
        }
    }

    /// <summary>
    /// Transmit current position over the network
    /// </summary>
    public void SendPositionToNetwork()
    {
        if (GameData.Instance.IsNetworkActive)
        {
            Vector3 pos = transform.position;
            networkView.RPC("RPCHandlePosUpdate", RPCMode.Others, pos);
        }
    }

	[RPC]
    public void RPCHandlePosUpdate(Vector3 position, NetworkMessageInfo nmi)
    {
        // Snaps to the sender's position, then stretches the current wall to it so the trail
        // doesn't lag.
        myTransform.position = position;
        UpdateWallSize();
    }

	[RPC]
    public void RPCHandleNetworkTurn(Vector3 position, Quaternion rotation, NetworkMessageInfo nmi)
    {
        // The absolute rotation overrides any drift from relative turns, so remote cycles end at
        // the server's heading.
        myTransform.position = position;
        myTransform.rotation = rotation;
        UpdateWallSize();
    }

    [RPC]
    public void RPCTurn(Vector3 pos, int direction)
    {   
        // Use local values, which may be more accurate
        myTransform.position = pos;
        UpdateWallSize();

        if (GameData.Instance.IsStandaloneServer)
        {
            // Turn your cycle and let all others see it for themselves... this has to be controlled per each client!
            networkView.RPC("RPCTurn", RPCMode.Others, pos, direction);
            // Clients take the else branch when the relay arrives. The server turns before reading
            // referenceTransform.rotation, so the next message carries the new heading.
            Turn(direction);

            // Make turn on all other cycles
            networkView.RPC("RPCHandleNetworkTurn", RPCMode.Others, pos, referenceTransform.rotation);

            // Stretches the old wall to the turn point before RPCHandleTurn starts the next one.
            UpdateWallSize();
            RPCHandleTurn(referenceTransform.position, referenceTransform.rotation, true, myTransform.position);
        }
        else
        {
            Turn(direction);
        }
    }

    /// <summary>
    /// Make the cycle turn left
    /// </summary>
    public void TurnLeft()
    {
        Turn(-1);
    }

    /// <summary>
    /// Make the cycle turn right
    /// </summary>
    public void TurnRight()
    {
        Turn(1);
    }

    /// <summary>
    /// Turn the cycle
    /// </summary>
    /// <param name="direction">Negative values are left, positive right.</param>
    public void Turn(int direction)
    {
        // direction is expected to be -1 or 1. The wall orientation set in
        // ConfigureCreatedWallObject only matches headings at right angles.
        myTransform.Rotate(0, 90*direction, 0);
        needsTurnUpdate = true;
    }

    /// <summary>
    /// The wall is centred between its start (lastPosition) and the reference point, with dirX/dirZ
    /// as ±0.5 on the travel axis. Example: lastPosition.z 10, reference z 30, dirZ 0.5 gives scale
    /// z 20 and position z 20. The prefab's local z is its length.
    /// </summary>
    private void UpdateWallSize()
    {
        if (currentWallObject != null)
        {
            Vector3 scl = wallTransform.localScale;
            Vector3 pos = wallTransform.position;
            // dirZ 0 means travel along x.
            if (dirZ == 0.0f)
            {
                scl.z = Mathf.Abs(lastPosition.x - referenceTransform.position.x);
            }
            else
            {
                scl.z = Mathf.Abs(lastPosition.z - referenceTransform.position.z);
            }
            pos.z = lastPosition.z + (scl.z * dirZ);
            // The axis with zero direction takes lastPosition's value, keeping the wall on the
            // line where it began. y is left unchanged.
            pos.x = lastPosition.x + (scl.z * dirX);

            wallTransform.localScale = scl;
            wallTransform.position = pos;
        }
    }

    private void HandleTurn(Vector3 pos, Quaternion rot, bool createNewWall, Vector3 lastCyclePosition)
    {
        RPCHandleTurn(pos, rot, createNewWall, lastCyclePosition);
    }

    [RPC]
    public void RPCHandleTurn(Vector3 pos, Quaternion rot, bool createNewWall, Vector3 lastCyclePosition)
    {
        log.DebugFormat("RPCHandleTurn({0}, {1}, {2}, {3})", pos, rot, createNewWall, lastCyclePosition);

        if (!GameData.Instance.IsStandaloneServer)
        {
            // The turn sound plays on every peer except the standalone server.
            AudioSource audioSource = (AudioSource)referenceObject.GetComponent(typeof(AudioSource));
            audioSource.pitch = Random.Range(0.9f, 1.1f);
            SoundManager.Instance.Play(audioSource);
        }
        
        CreateNewWallObject(pos, rot, createNewWall, lastCyclePosition);
    }

    /// <summary>
    /// Stop the last wall element from growing and create
    /// a new wall segment going ahead.
    /// </summary>
    private void CreateNewWallObject(Vector3 pos, Quaternion rot, bool createNewWall, Vector3 lastCyclePosition)
    {
        log.DebugFormat("CreateNewWallObject({0}, {1}, {2}, {3})", pos, rot, createNewWall, lastCyclePosition);

        // Null after a jump or before the first wall, when there is no growing wall to stop.
        if (currentWallTimer != null)
        {
            // Start the StopWatch for previous Object
            currentWallTimer.StartTimer();
            currentWallJointTimer.StartTimer();
            // The previous wall stops growing once currentWallObject is replaced or cleared below.
            // Its timer starts now.
            previousWallTimer = currentWallTimer;
            currentWallTimer = null;
        }
        // On a networked client nothing is created here. currentWallObject stays as it is until
        // the server's RPCConfigureCreatedWallObject arrives.
        if (createNewWall)
        {
            // Make a new wall-segment for ourselves.
            if (GameData.Instance.IsStandaloneServer)
            {
                // The networked wall exists on every peer. Clients find their copy through the
                // viewID sent next and configure it the same way.
                currentWallObject = (Transform)Network.Instantiate(wallObject, pos, rot, networkView.group);
                ConfigureCreatedWallObject(lastCyclePosition);
				networkView.RPC("RPCConfigureCreatedWallObject", RPCMode.Others, lastCyclePosition, currentWallObject.networkView.viewID);
            }
            else if (!GameData.Instance.IsNetworkActive)
            {
                currentWallObject = (Transform)Instantiate(wallObject, pos, rot);
                ConfigureCreatedWallObject(lastCyclePosition);
            }
            else
            {
                // Wait for message by server
            }
        }
		else
		{
			// Null stops UpdateWallSize, leaving a gap in the wall while airborne.
			currentWallObject = null;
		}
    }

	[RPC]
	public void RPCConfigureCreatedWallObject(Vector3 lastCyclePosition, NetworkViewID viewID)
	{
        log.DebugFormat("RPCConfigureCreatedWallObject({0}, {1})", lastCyclePosition, viewID);
		// NetworkView.Find needs the network-instantiated wall to exist on this peer already.
		currentWallObject = NetworkView.Find(viewID).transform;
        ConfigureCreatedWallObject(lastCyclePosition);
	}

    private void ConfigureCreatedWallObject(Vector3 lastCyclePosition)
    {
		currentWallObject.renderer.material.color = cycleParameters.PlayerData.WallColor;
		currentWallObject.name = string.Format("LightWall {0} of {1}", wallSegmentID++, cycleParameters.PlayerData.PlayerName);
        if (currentWallTimer != null)
            previousWallTimer = currentWallTimer;

        // Register this wall at our 'followers'
        currentWallTimer = (WallTimer)currentWallObject.GetComponent(typeof(WallTimer));
        currentWallTimer.owner = this;
        currentWallTimer.ownerPlayer = cycleParameters.PlayerData;
        // Recorded so RemoveWalls can reach it. RemoveWallObject takes it out again.
        myWalls.Add(currentWallTimer);

        // Create a joint at the wall-segment junction
        currentWallJointObject = (Transform)Instantiate(wallJointObject, myTransform.position, myTransform.rotation);
        currentWallJointObject.renderer.material.color = cycleParameters.PlayerData.WallColor;

        currentWallJointTimer = (WallTimer) currentWallJointObject.GetComponent(typeof (WallTimer));

        // Warn if the joint has no timer attached
        if (currentWallJointTimer == null)
        {
            // A joint without WallTimer is not tracked, so RemoveWalls never reaches it.
            log.WarnFormat("{0} has no WallTimer attached to it!", currentWallJointObject.gameObject.name);
        }
        else
        {
            currentWallJointTimer.owner = this;
            myWallJoints.Add(currentWallJointTimer);
        }

        wallTransform = currentWallObject.transform;
        // Start anchor of the new wall. UpdateWallSize measures the length from here.
        lastPosition = lastCyclePosition;

        // Set walls orientation
        if (Mathf.Round(myTransform.eulerAngles.y) % 360 == 0)
        {
            // Rounding absorbs float drift in eulerAngles. A heading other than 0, 90, 180 or 270
            // matches no branch and keeps the previous directions.
            dirZ = 0.5f;
            dirX = 0.0f;
        }
        else if (Mathf.Round(myTransform.eulerAngles.y) == 90)
        {
            dirZ = 0.0f;
            dirX = 0.5f;
        }
        else if (Mathf.Round(myTransform.eulerAngles.y) == 180)
        {
            dirZ = -0.5f;
            dirX = 0.0f;
        }
        else if (Mathf.Round(myTransform.eulerAngles.y) == 270)
        {
            dirZ = 0.0f;
            dirX = -0.5f;
        }
        // Ends the per-frame retries that Update drives through needsInitialization.
        needsInitialization = false;
    }

    /// <summary>
    /// Handle PowerUp actions
    /// </summary>
    private void CheckPowerUpKeys()
    {
        if (currentVelocityUp != 0) // No power-ups when falling.
            return;

        // This runs only for the user-controlled cycle, so power-ups are charged to the local
        // player.
        PlayerData self = GameData.Instance.PlayerSelfData;

        // T = Slow motion
        if (Input.GetKeyDown("t") && !LevelStatus.Instance.IsBulletTime)
        {
            // Keys are checked independently, so several power-ups can fire in the same frame.
            self.UsePowerUp(PowerUp.PowerUpType.SloMo);
            LevelStatus.Instance.StartBulletTime();
        }
        
        // R = Remove walls
        if (Input.GetKeyDown("r"))
        {
            self.UsePowerUp(PowerUp.PowerUpType.DropWall);
            // Walls are removed untinted and at once, here and on remote peers.
            RemoveWalls(false, true);
            SendRemoveWallsToNetwork(false, true);
        }

        // M = Map on
        if (Input.GetKeyDown("m") && !LevelStatus.Instance.cameraMap.gameObject.active )
        {
            self.UsePowerUp(PowerUp.PowerUpType.Map);
            // The map camera's active flag also serves as the "map already on" check above.
            LevelStatus.Instance.cameraMap.gameObject.active = true;
        }
        
        // W or UP = temporarily increase speed
        if (Input.GetKeyDown("w") || Input.GetKeyDown("up"))
        {
            self.UsePowerUp(PowerUp.PowerUpType.SpeedUp);
            ChangeSpeed(speedUpAmount, speedUpTime);
        }

        // S or DOWN = temporarily decrease speed
        if (Input.GetKeyDown("s") || Input.GetKeyDown("down"))
        {
            self.UsePowerUp(PowerUp.PowerUpType.SlowDown);
            ChangeSpeed(-slowDownAmount, slowDownTime);
        }

        // Space = Jump
        if (Input.GetKeyDown("space"))
        {
            self.UsePowerUp(PowerUp.PowerUpType.Jump);
            Jump();
        }

        // x = Shoot
        if (Input.GetKeyDown("x"))
        {
            self.UsePowerUp(PowerUp.PowerUpType.ShootWall);
            ShootWall();

        }

        // f = Smoke
        if (Input.GetKeyDown("f"))
        {
            self.UsePowerUp(PowerUp.PowerUpType.Smoke);
            StartSmoke();
        }
    }

    public void SendRemoveWallsToNetwork(bool tint, bool removeImmediately)
    {
        if (GameData.Instance.IsNetworkActive)
        {
            networkView.RPC("RPCRemoveWalls", RPCMode.Others, tint, removeImmediately);
        }
    }
    
	[RPC]
	public void RPCRemoveWalls(bool tint, bool removeImmediately)
	{
		RemoveWalls(tint, removeImmediately);
	}
	
    /// <summary>
    /// Deletes all existing walls. The timers of the walls will do the rest.
    /// </summary>
    public void RemoveWalls(bool tint, bool removeImmediately)
    {
        // Entries may be destroyed objects, which Unity compares equal to null.
        foreach (WallTimer wall in myWalls)
        {
            if (wall != null)
            {
                if (tint)
                {
                    wall.transform.renderer.material.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                }
                if (removeImmediately)
                {
                    wall.RemoveImmediately();
                }
                else
                {
                    wall.StartTimerAfterExplosion();
                }
            }
        }

        foreach (WallTimer wallJoint in myWallJoints)
        {
            if (wallJoint != null)
            {
                if (tint)
                {
                    wallJoint.transform.renderer.material.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                }
                if (removeImmediately)
                {
                    wallJoint.RemoveImmediately();
                }
                else
                {
                    wallJoint.StartTimerAfterExplosion();
                }
            }
        }
    }

    public void RemoveWallObject(WallTimer wallObject)
    {
        // A timer sits in only one of the lists. List.Remove on the other does nothing.
        myWalls.Remove(wallObject);
        myWallJoints.Remove(wallObject);
    }

    public void ChangeSpeed(float changeAmount, float duration)
    {
        // Runs as a local coroutine. Remote peers get only the start and end messages sent inside
        // it.
        StartCoroutine(RPCChangeSpeed(changeAmount,duration));
    }

    /// <summary>
    /// Change the velocity by "changeAmount" for the given duration of time (in seconds)
    /// </summary>
	[RPC] // This has to be here to make CoRroutine-Methods Network-Messages possible.
    public IEnumerator RPCChangeSpeed(float changeAmount, float duration)
    {
        if (GameData.Instance.IsNetworkActive)
        {
            // The position goes first, so remote peers apply the change from the same spot.
            networkView.RPC("RPCHandlePosUpdate", RPCMode.Others, myTransform.position);
            networkView.RPC("RPCChangeSpeedStart", RPCMode.Others, changeAmount);
        }
        RPCChangeSpeedStart(changeAmount);

        yield return new WaitForSeconds(duration);

        // Resets to standard instead of undoing changeAmount, so the first change to end cancels
        // all overlapping ones. Example: speed-up (+20, 4 s), then slow-down (−15, 5 s): 40 → 60 →
        // 45, then 40 at the speed-up's end.
        RPCChangeSpeedEnd();
        if (GameData.Instance.IsNetworkActive)
        {
            networkView.RPC("RPCChangeSpeedEnd", RPCMode.Others);
            networkView.RPC("RPCHandlePosUpdate", RPCMode.Others, myTransform.position);
        }
    }

    [RPC]
    public void RPCChangeSpeedStart(float changeAmount)
    {
        // Only the first of overlapping changes keeps the pitch to go back to.
        if (currentVelocity == standardGameVelocity)
            originalPitch = engineSound.pitch;
        currentVelocity += changeAmount;
        // Pitch rises by 0.01 per unit of speed, so +20 raises it by 0.2.
        engineSound.pitch += changeAmount * 0.01f;
    }

    [RPC]
    public void RPCChangeSpeedEnd()
    {
        currentVelocity = standardGameVelocity;
        // Restores the pitch saved by the first of the overlapping changes.
        engineSound.pitch = originalPitch;
    }

    /// <summary>
    /// The Cycle preforms a physically weird high jumps
    /// </summary>
    public void Jump()
    {
        if (GameData.Instance.IsNetworkActive)
        {
            // The position goes first, so the server jumps from where the player was.
            networkView.RPC("RPCHandlePosUpdate", RPCMode.Server, myTransform.position);
            networkView.RPC("RPCJumpServer", RPCMode.Server);
        }
        else
        {
            RPCJump();
        }
    }

    [RPC]
    public void RPCJumpServer()
    {
        networkView.RPC("RPCHandlePosUpdate", RPCMode.Others, myTransform.position);
        // The sending client is among Others, so its own cycle jumps only when this arrives.
        networkView.RPC("RPCJump", RPCMode.Others);
        RPCJump();
    }

    [RPC]
    public void RPCJump()
    {
        UpdateWallSize();
        // Stretches the wall to the take-off point, then ends it without a new one until landing.
        HandleTurn(referenceTransform.position, referenceTransform.rotation, false, myTransform.position);
        currentVelocityUp = jumpImpulse;
        // With the defaults, speed drops from 40 to 30 until landing resets it.
        currentVelocity -= jumpSlowDown;
        // Do camera movement for jump
        if (GameData.Instance.PlayerSelfData.Equals(cycleParameters.PlayerData))
        {
            ((SmoothJumpCam)LevelStatus.Instance.cameraJump.GetComponent(typeof(SmoothJumpCam))).Initialize(this);

            // Lower volume of sounds while in air
            AudioSource source = (AudioSource)LevelStatus.Instance.GetComponent(typeof(AudioSource));
            // Saves the music volume in SoundManager.musicVolume for RPCJumpLanded to restore.
            SoundManager.Instance.musicVolume = source.volume;
            source.volume = 0.3f;
            engineSoundVolume = engineSound.volume;
            engineSound.volume = 0.01f;
            SoundManager.Instance.Play(jumpSound);
        }
    }

    /// <summary>
    /// Enable the particle generator to emit Smoke, but only for a certain duration.
    /// </summary>
    public void StartSmoke()
    {
        StartCoroutine(Smoker());
        if (GameData.Instance.IsNetworkActive)
        {
            // Each peer runs its own coroutine, timed by its own smokeDuration.
            networkView.RPC("Smoker", RPCMode.Others);
        }
    }

    [RPC]
    public IEnumerator Smoker() // Yes, it's a RPC! It ought to be, to function correctly over network.
    {        
        smokeGenerator.emit = true;
        SoundManager.Instance.Play(smokeSound);
        yield return new WaitForSeconds(smokeDuration);
        smokeGenerator.emit = false;
        SoundManager.Instance.Stop(smokeSound);
    }

    /// <summary>
    /// Instanciate and shoot a projectile
    /// </summary>
    public void ShootWall()
    {
        if (GameData.Instance.IsNetworkActive)
        {
            networkView.RPC("RPCHandlePosUpdate", RPCMode.Others, myTransform.position);
            networkView.RPC("RPCShootWall", RPCMode.Server); // Server creates projectiles
        }
        else
        {
            RPCShootWall();
        }
    }

    [RPC]
    public void RPCShootWall()
    {
        // The front point comes from CycleAI, so a cycle that shoots needs that component even
        // when player-controlled.
        CycleAI cyclePoints = (CycleAI) transform.GetComponent(typeof (CycleAI));
        if (!GameData.Instance.IsStandaloneServer)
        {
            // Local game
			
            Transform projectileClone = (Transform)Instantiate(projectile, cyclePoints.refPointFront2Medium.position, transform.rotation);
            Projectile projectileScript = (Projectile)projectileClone.GetComponent(typeof(Projectile));
            projectileScript.ShootProjectile(cycleParameters.PlayerData);
        }
        else
        {
            // Server
            Transform projectileClone = (Transform)Network.Instantiate(
                projectile,
                cyclePoints.refPointFront2Medium.position,
                transform.rotation,
                networkView.group);
            Projectile projectileScript = (Projectile)projectileClone.GetComponent(typeof(Projectile));
            projectileScript.ShootProjectile(cycleParameters.PlayerData);
        }
    }
}
