using UnityEngine;

/// <summary>
/// The map camera: hangs straight above its target and looks down on it.
/// </summary>
[AddComponentMenu("Camera-Control/Smooth Follow Map")]
public class SmoothFollowMap : MonoBehaviour
{
    private static readonly JCsLogger log = new JCsLogger(typeof(SmoothFollowMap));

    public Transform target;
    public float height = 150.0f;

    void LateUpdate()
    {
        if (target == null)
            return;

        transform.position = target.position + Vector3.up * height;
        // Straight down, with the world's forward at the top of the map.
        transform.rotation = Quaternion.Euler(90, 0, 0);
    }
}
