/*
 * Holds session-wide settings and the roster in one lazily created instance reached through
 * Instance. The local player and the team list live here, so any code can read them without
 * holding a reference.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameData
{	
    public bool IsStandaloneServer = false;
    public bool IsNetworkActive = false;
	
    public int DifficultyLevel = 10;
    public int ProactiveLevel = 1;
	public int TeamCount = 2;
	public int TeamSize = 3;

    private static GameData instance;
	
    private PlayerData playerSelfData;
	private List<TeamData> teams = new List<TeamData>(5);

    public static GameData Instance
    {
        get
        {
            if (instance == null)
			{
                instance = new GameData();
			}
            return instance;
        }
    }
	
	public PlayerData PlayerSelfData
	{
		get
		{
			// The local player is created on first read and marked as user controlled.
			if(playerSelfData == null)
			{
				playerSelfData = new PlayerData();
				playerSelfData.IsUserControlled = true;
			}	
			return playerSelfData;			
		}
		set
        {
			playerSelfData = value;
		}
	}
    
	public List<TeamData> Teams
    {
		get
		{
			return teams;
		}
	}
}
