using UnityEngine;

/// <summary>
/// The constructor every other PlayerData constructor chains to.
/// </summary>
public partial class PlayerData
{
	public PlayerData(string id, string name, Color wallColor)
	{
		uniqueID = id;
		PlayerName = name;
		WallColor = wallColor;
	}
}
