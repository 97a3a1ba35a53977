/*
 * Plays a brief full-screen explosion flash by fading a glow and an optional motion blur back to
 * rest. ExplodeSelf or ExplodeOpponent loads starting values and damping rates, then switches the
 * effects and this component on. Update then eases each value toward its rest target every frame
 * and copies it into the effects. Once the motion blur amount falls under switchOffThreshold,
 * Update switches everything off again.
 */
using UnityEngine;

[RequireComponent(typeof(GlowEffect))]
[RequireComponent(typeof(MotionBlur))]
public class ExplosionCamera : MonoBehaviour
{
	public float ownExplosionDamping;
	public float ownExplosionGlowTintDamping;
	public float opponentExplosionDamping;
	public float opponentExplosionGlowTintDamping;
	public float switchOffThreshold;

	public Color ownExplosionColor;
	public float ownMaxGlowIntensity;
	public float ownMaxBlurSpread;
	public float ownMaxMotionBlurAmount;

	public Color opponentExplosionColor;
	public float opponentMaxGlowIntensity;
	public float opponentMaxBlurSpread;
	public float opponentMaxMotionBlurAmount;

	private Color  currentExplosionColor;
	private float  currentGlowIntensity;
	private float  currentBlurSpread;
	private float  currentMotionBlurAmount;

	private float  explosionDamping;
	private float  explosionGlowTintDamping;
    private Color  finalColor;
	
    private GlowEffect glowEffect;
    private MotionBlur motionBlur;
	
    private bool isExplodeSelf = false;
	
	void Awake()
	{
        glowEffect = (GlowEffect) GetComponent(typeof(GlowEffect));
        motionBlur = (MotionBlur) GetComponent(typeof(MotionBlur));
        // Both effects start disabled, so nothing is drawn until an explosion call turns them on.
        glowEffect.enabled = false;
        if(motionBlur != null)
            motionBlur.enabled = false;        
    }
	
	void Update ()
	{
		// If the glow was switched off elsewhere, the flash counts as over and this component
		// stops updating.
		if(! glowEffect.enabled)
		{
			enabled = false;		
			return;		
		}
	
        // Lerp with damping times deltaTime covers a fixed fraction of the remaining distance each
        // frame: damping 2 and a 0.02 s frame give 0.04, so intensity 10 becomes 9.6. Lerp clamps
        // the fraction to 1, so a large damping reaches the target at once.
        currentExplosionColor = Color.Lerp (currentExplosionColor, finalColor, explosionGlowTintDamping * Time.deltaTime);
        currentGlowIntensity = Mathf.Lerp (currentGlowIntensity, 0f , explosionDamping * Time.deltaTime);
        // Blur spread settles at 0.5, while intensity and motion blur fade to zero.
        currentBlurSpread = Mathf.Lerp (currentBlurSpread, 0.5f, explosionDamping * Time.deltaTime);
        currentMotionBlurAmount = Mathf.Lerp (currentMotionBlurAmount, 0f, explosionDamping * Time.deltaTime);
		
        glowEffect.glowTint = currentExplosionColor;
        glowEffect.glowIntensity = currentGlowIntensity;
        glowEffect.blurSpread = currentBlurSpread;

        if(motionBlur != null)
            motionBlur.blurAmount = currentMotionBlurAmount;
		
		// The tracked motion blur amount ends the flash even when no MotionBlur component exists.
		if(currentMotionBlurAmount < switchOffThreshold)
		{
            glowEffect.enabled = false;
            if(motionBlur != null)
                motionBlur.enabled = false;
            enabled = false;
            isExplodeSelf = false;
		}
	}
	
    public void ExplodeSelf()
    {
        isExplodeSelf = true;
        glowEffect.enabled = true;
        if (motionBlur != null)
            motionBlur.enabled = true;
        currentExplosionColor = ownExplosionColor;
        currentGlowIntensity = ownMaxGlowIntensity;
        currentBlurSpread = ownMaxBlurSpread;
        currentMotionBlurAmount = ownMaxMotionBlurAmount;
        explosionDamping = ownExplosionDamping;
        explosionGlowTintDamping = ownExplosionGlowTintDamping;
        enabled = true;
    }

    /// <summary>
    /// Another player's cycle blew up: as ExplodeSelf, but from the opponent values, with the
    /// starting intensity, spread and blur scaled by factor (smaller for far explosions).
    /// </summary>
    public void ExplodeOpponent(float factor)
    {
        isExplodeSelf = false;
        glowEffect.enabled = true;
        if (motionBlur != null)
            motionBlur.enabled = true;
        currentExplosionColor = opponentExplosionColor;
        // Only intensity, spread and blur are scaled, not the tint: a factor of 0.5 with a maximum
        // intensity of 4 starts the glow at 2.
        currentGlowIntensity = opponentMaxGlowIntensity * factor;
        currentBlurSpread = opponentMaxBlurSpread * factor;
        currentMotionBlurAmount = opponentMaxMotionBlurAmount * factor;
        explosionDamping = opponentExplosionDamping;
        explosionGlowTintDamping = opponentExplosionGlowTintDamping;
        enabled = true;
    }
}
