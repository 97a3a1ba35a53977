// Stand-in for the camera's motion blur image effect (not the effect itself): it holds the value
// that ExplosionCamera sets; nothing is drawn.
using UnityEngine;

/// <summary>
/// The motion blur effect's settings.
/// </summary>
public class MotionBlur : MonoBehaviour
{
    public float blurAmount = 0.8f;
    public bool extraBlur = false;
}
