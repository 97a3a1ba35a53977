using UnityEngine;

/// <summary>
/// The informations displayed for players (as billboards)
/// above every cycle. To be attached to a single billboard.
/// </summary>
public class PlayerNameUpdate : MonoBehaviour
{
    /// <summary>
    /// Fields are set in the inspector; this class defines no behaviour.
    /// </summary>
    public Camera cameraMain;
    public CycleParameters cycleParameters;
	public bool isTeamName;
}
