/*
 * Describes one participant: identity, team, control mode, AI levels, network state, statistics
 * and a per-type power-up inventory. Identity rests solely on the unique ID string, which Equals,
 * GetHashCode and ToString all read. The inventory is a dictionary of counts. AddPowerUp raises a
 * count and UsePowerUp lowers it, removing the key once it reaches zero; AvailablePowerUps and
 * PowerUpCount read the counts back.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public partial class PlayerData
{
	public string uniqueID;
	
    public string PlayerName;
	
	public TeamData Team;
    public Color WallColor;

	public bool IsUserControlled = false;
	public bool IsNetworkControlled = false;

	private bool isAlive = true;
	private int difficultyLevel = 5;
    private int proactiveLevel = 5;
	
    private NetworkPlayer networkPlayer;
    private bool isReadyToPlay = false;
	private bool hasLoadedLevel = false;

    private PlayerStats stats;
	
	/// <summary>
	/// Every type starts at zero, which is not listed as available.
	/// </summary>
	private Dictionary<PowerUp.PowerUpType, int> powerUps = new Dictionary<PowerUp.PowerUpType, int>()
	{
		{ PowerUp.PowerUpType.DropWall, 0 }
		, {PowerUp.PowerUpType.Jump, 0}
		, {PowerUp.PowerUpType.ShootWall, 0}
		, {PowerUp.PowerUpType.Map, 0}
		, {PowerUp.PowerUpType.SpeedUp, 0}
		, {PowerUp.PowerUpType.SlowDown, 0}
		, {PowerUp.PowerUpType.Smoke, 0}
		, {PowerUp.PowerUpType.SloMo, 0}
	};
	
	
    private CycleParameters cycleParameters;
	
	/// <summary>
	/// Missing arguments are filled in: a fresh GUID string for the ID, and a random default name
	/// and color from MainConfig.
	/// </summary>
	public PlayerData() : this(System.Guid.NewGuid().ToString(), MainConfig.Instance.PickRandomDefaultName(), MainConfig.Instance.PickRandomDefaultColor())
	{
	}
	
	public PlayerData(string id) : this(id, MainConfig.Instance.PickRandomDefaultName(), MainConfig.Instance.PickRandomDefaultColor())
	{
	}
	
	public PlayerData(string id, string name) : this(id, name, MainConfig.Instance.PickRandomDefaultColor())
	{
	}
	
	
	public string UniqueID
	{
		get	
		{	
			return uniqueID;
		}
	}
	
	public bool IsAlive
	{
		get
		{	
			return isAlive;
		}
		set
		{	
			isAlive = value;
		}
	}
	
	public int DifficultyLevel
	{
		get
		{
			return difficultyLevel;
		}
		set
		{
			// Values are clamped, not rejected: setting 15 stores 10 and setting 0 stores 1.
			difficultyLevel = Mathf.Clamp(value, 1, 10);
		}
	}
	
	public int ProactiveLevel
	{
		get
		{
			return proactiveLevel;
		}
		set
		{
			// The proactive range is 0 to 40, wider than the difficulty range.
			proactiveLevel = Mathf.Clamp(value, 0, 40);
		}
	}

	public NetworkPlayer NetworkPlayer
	{
		get
		{
			return networkPlayer;
		}
		set
		{
			networkPlayer = value;
		}
	}

	public bool IsReadyToPlay
	{
		get
		{
			return isReadyToPlay;
		}
		set
		{
			isReadyToPlay = value;
		}
	}
	
	public bool HasLoadedLevel
	{
		get
		{
			return hasLoadedLevel;
		}
		set
		{
			hasLoadedLevel = value;
		}
	}
	
    public PlayerStats Stats
    {
        get
        {
            // Statistics are created on first read, and again after null is assigned, so this
            // getter never returns null.
            if (stats == null)
                stats = new PlayerStats();
            return stats;
        }
        set
        {
            stats = value;
        }
    }
    
	public void AddPowerUp(PowerUp.PowerUpType type)
	{
		if(powerUps.ContainsKey(type))
		{
			powerUps[type] = powerUps[type] + 1;
		}
		else
		{
			// A key removed by UsePowerUp comes back here with a count of one.
			powerUps[type] = 1;
		}
	}
	
	/// <summary>
	/// Using an absent type is ignored; a count that reaches zero or below removes the key.
	/// </summary>
	public void UsePowerUp(PowerUp.PowerUpType type)
	{
		if(powerUps.ContainsKey(type))
		{
			powerUps[type] = powerUps[type] - 1;

			if(powerUps[type] <= 0)
				powerUps.Remove(type);
		}
	}
	
	/// <summary>
	/// Returns a copy of the keys with a positive count, so callers may change power-ups while
	/// iterating it.
	/// </summary>
	public List<PowerUp.PowerUpType> AvailablePowerUps
	{
		get
		{
			// The Where filter drops keys that still hold zero, such as the starting entries.
			List<PowerUp.PowerUpType> availablePowerups = new List<PowerUp.PowerUpType>(powerUps.Keys.Where(type => powerUps[type] > 0));
			return availablePowerups;
		}
	}
	
	public int PowerUpCount(PowerUp.PowerUpType type)
	{
		if(powerUps.ContainsKey(type))
			return powerUps[type];
		return 0;
	}
	
    public CycleParameters CycleParameters
    {
        get
        {
            return cycleParameters;
        }
        set
        {
            cycleParameters = value;
        }
    }

    public override bool Equals(object obj)
    {
		// Two instances with the same ID compare equal even if their names or colors differ. A
		// null ID throws here and in GetHashCode.
		return obj is PlayerData && UniqueID.Equals(((PlayerData)obj).UniqueID);			
	}

	public override int  GetHashCode()
	{
		return UniqueID.GetHashCode();		
	}
	
	public override string ToString()
	{
		return string.Format("Player: {0} [{1}]", PlayerName, UniqueID);
	}
}
