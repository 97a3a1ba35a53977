/*
 * Names a team, lists its members and carries a unique ID. The ID alone decides equality and
 * hashing, so renaming a team or changing its members keeps it the same key.
 */
using UnityEngine;
using System.Collections.Generic;

public class TeamData 
{
	private string uniqueID;
    
    public bool IsPlayersTeam = false;
    
	public string TeamName = "Nameless Team";
    		
	public List<PlayerData> TeamMembers = new List<PlayerData>(5);
	
    public bool IsSpawning = true;

    public TeamData(string teamName)
	{
		// Without a given ID, each team gets a new GUID string.
		uniqueID = System.Guid.NewGuid().ToString();
		this.TeamName = teamName;
	}
	
	public TeamData(string uniqueID, string teamName)
	{
		this.uniqueID = uniqueID;
		this.TeamName = teamName;
	}
	
	public string UniqueID
	{
		get	
		{	
			return uniqueID;
		}
	}
	
	public override bool Equals(object obj)
	{
		return obj is TeamData && UniqueID.Equals(((TeamData)obj).UniqueID);			
	}

	public override int  GetHashCode()
	{
		return UniqueID.GetHashCode();		
	}
	
	public override string ToString()
	{
		return string.Format("Team: {0} [{1}]", TeamName, UniqueID);
	}

}
