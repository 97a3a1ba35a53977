using UnityEngine;

/// <summary>
/// Steers a cycle that neither the player nor the network controls. It looks ahead and to both
/// sides and turns away from walls and cycles toward the side with more room; it sees further the
/// higher its player's DifficultyLevel, and turns of its own accord more often the higher its
/// ProactiveLevel. Also holds the point where the cycle's shots start.
/// </summary>
[AddComponentMenu("TRaceON Cycles/Cycle AI")]
public class CycleAI : MonoBehaviour
{
    private static readonly JCsLogger log = new JCsLogger(typeof(CycleAI));

    /// <summary>
    /// The point in front of the cycle where its shots start.
    /// </summary>
    public Transform refPointFront2Medium;

    /// <summary>
    /// Look-ahead distance is lookAheadBase + lookAheadPerLevel * DifficultyLevel: 8 m at level 1
    /// and 35 m at level 10 with the defaults (0.2 s and 0.9 s at the standard 40 m/s).
    /// </summary>
    public float lookAheadBase = 5.0f;
    public float lookAheadPerLevel = 3.0f;

    /// <summary>
    /// How far the cycle looks to the sides when it compares their free space.
    /// </summary>
    public float sideLookDistance = 100.0f;

    /// <summary>
    /// The rays start this far above the cycle's pivot, which sits on the floor.
    /// </summary>
    public float rayHeight = 0.5f;

    /// <summary>
    /// Chance per second of a turn of its own accord, per ProactiveLevel: 0.4 per second at the
    /// highest level 40 with the default.
    /// </summary>
    public float proactiveTurnChancePerLevel = 0.01f;

    /// <summary>
    /// Seconds after a turn before the next one, so the turn and its new wall are completed first.
    /// </summary>
    public float turnCooldown = 0.1f;

    private float turnCooldownLeft = 0;
    private CycleParameters cycleParameters;

    /// <summary>
    /// Called every frame by MoveCycleDigitally for a cycle that no one else steers.
    /// </summary>
    public void HandleAI(MoveCycleDigitally cycle)
    {
        if (cycle.CurrentVelocity == 0)
            return;

        if (turnCooldownLeft > 0)
        {
            turnCooldownLeft -= Time.deltaTime;
            return;
        }

        if (cycleParameters == null)
        {
            cycleParameters = (CycleParameters)GetComponent(typeof(CycleParameters));
        }
        PlayerData playerData = cycleParameters.PlayerData;

        float lookAhead = lookAheadBase + lookAheadPerLevel * playerData.DifficultyLevel;
        float freeAhead = FreeDistance(transform.forward, lookAhead);

        if (freeAhead < lookAhead)
        {
            // Something is in the way: turn to the side with more room, unless neither side has
            // more room than straight ahead.
            float freeLeft = FreeDistance(-transform.right, sideLookDistance);
            float freeRight = FreeDistance(transform.right, sideLookDistance);

            if (freeLeft > freeAhead || freeRight > freeAhead)
            {
                int direction;
                if (freeLeft == freeRight)
                {
                    direction = Random.Range(0f, 1f) < 0.5f ? -1 : 1;
                }
                else
                {
                    direction = freeLeft > freeRight ? -1 : 1;
                }
                log.DebugFormat("{0} evades: {1} m free ahead, {2} m left, {3} m right", playerData.PlayerName, freeAhead, freeLeft, freeRight);
                Turn(cycle, direction);
            }
            return;
        }

        // The way is free: now and then turn of its own accord, to a side that is free as far as
        // the cycle looks ahead.
        if (Random.Range(0f, 1f) < proactiveTurnChancePerLevel * playerData.ProactiveLevel * Time.deltaTime)
        {
            bool leftFree = FreeDistance(-transform.right, lookAhead) >= lookAhead;
            bool rightFree = FreeDistance(transform.right, lookAhead) >= lookAhead;

            if (leftFree && rightFree)
            {
                log.DebugFormat("{0} turns of its own accord", playerData.PlayerName);
                Turn(cycle, Random.Range(0f, 1f) < 0.5f ? -1 : 1);
            }
            else if (leftFree || rightFree)
            {
                log.DebugFormat("{0} turns of its own accord", playerData.PlayerName);
                Turn(cycle, leftFree ? -1 : 1);
            }
        }
    }

    /// <summary>
    /// Negative is left, positive right, as in MoveCycleDigitally.Turn.
    /// </summary>
    private void Turn(MoveCycleDigitally cycle, int direction)
    {
        if (direction < 0)
        {
            cycle.TurnLeft();
        }
        else
        {
            cycle.TurnRight();
        }
        turnCooldownLeft = turnCooldown;
    }

    /// <summary>
    /// Free distance from the cycle along direction, at most maxDistance. The cycle's own collider
    /// and power-ups are looked through: the ray starts again 10 cm past the hit, at most 50
    /// times, so even a ray that hits the collider it starts inside of walks out of it.
    /// </summary>
    private float FreeDistance(Vector3 direction, float maxDistance)
    {
        Vector3 origin = transform.position + Vector3.up * rayHeight;
        float travelled = 0;
        RaycastHit hit;

        for (int i = 0; i < 50 && travelled < maxDistance; i++)
        {
            if (!Physics.Raycast(origin, direction, out hit, maxDistance - travelled))
            {
                return maxDistance;
            }

            if (!IsIgnored(hit.collider))
            {
                return travelled + hit.distance;
            }

            float skip = hit.distance + 0.1f;
            travelled += skip;
            origin += direction * skip;
        }
        return maxDistance;
    }

    private bool IsIgnored(Collider other)
    {
        return other.gameObject == gameObject
            || other.GetComponent(typeof(PowerUp)) != null
            || other.GetComponent(typeof(PowerUpCollision)) != null;
    }
}
