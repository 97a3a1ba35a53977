using UnityEngine;

// Just a little helper class to sync the random color of cycle-statue with the cycle.

public class SyncWallColor : MonoBehaviour
{
    public Transform parentWall;
    
    private void Start()
    {
        // Copied once at Start; later color changes on parentWall aren't followed.
        transform.renderer.material.color = parentWall.renderer.material.color;
    }
}
