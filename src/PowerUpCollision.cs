/*
 * Plays a bounce sound for impacts faster than 1, louder for harder impacts, and plays it at a
 * fixed volume when a cycle enters the trigger.
 */
using UnityEngine;

[RequireComponent (typeof(Rigidbody))]
public class PowerUpCollision : MonoBehaviour
{
    private static readonly JCsLogger log = new JCsLogger(typeof(PowerUpCollision));

    public AudioSource powerUpBounce;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnCollisionEnter(Collision collision)
    {
        if(collision.relativeVelocity.magnitude > 1.0f)
        {
            // Volume scales with impact speed, capped at 4: a speed of 2.0 gives 0.5, and any
            // speed of 4 or more gives 1.
            powerUpBounce.volume = Mathf.Min(4F, collision.relativeVelocity.magnitude) / 4F;
            SoundManager.Instance.Play(powerUpBounce);
        }
    }

    void OnTriggerEnter(Collider collider)
    {
        if(collider.GetComponent(typeof(MoveCycleDigitally)) != null)
        {
            log.Debug("Collision with Cycle");
            powerUpBounce.volume = 5F;
            SoundManager.Instance.Play(powerUpBounce);
        }
    }
}
