// Stand-in for the camera's glow image effect (not the effect itself): it holds the values that
// ExplosionCamera sets; nothing is drawn.
using UnityEngine;

/// <summary>
/// The glow effect's settings.
/// </summary>
public class GlowEffect : MonoBehaviour
{
    public float glowIntensity = 1.5f;
    public int blurIterations = 3;
    public float blurSpread = 0.7f;
    public Color glowTint = new Color(1, 1, 1, 0);
}
