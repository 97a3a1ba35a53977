/*
 * Shows a pickup whose icon texture is chosen from powerUpType at start, and plays a collection
 * sequence when OnPowerUpCollected is called. The sequence darkens the light, stops particle
 * emission, shrinks the collider, pops the icon upward, waits for it to settle, then spawns the
 * explosion prefab, plays its sound and destroys the pickup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent (typeof(NetworkView))]
public class PowerUp : MonoBehaviour
{

    public enum PowerUpType
    {
        DropWall,
        Jump,
        Map,
        ShootWall,
        SloMo,
        SlowDown,
        Smoke,
        SpeedUp
    }

    public PowerUpType powerUpType;

    public GameObject icon;
    public Light myLight;
    public Transform powerUpExplosion;

    public Texture textureDropWall;
    public Texture textureJump;
    public Texture textureMap;
    public Texture textureShootWall;
    public Texture textureSloMo;
    public Texture textureSlowDown;
    public Texture textureSmoke;
    public Texture textureSpeedUp;

    public AudioSource powerUpSound;
    public AudioSource powerUpPickUp;
    public AudioSource powerUpBounce;

    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
        // Takes the manager's level group, so NetworkManager.Instance must already exist when
        // Start runs.
        networkView.group = NetworkManager.Instance.CurrentLevelGroup;
        Material material = icon.renderer.material;
        // An enum value with no case leaves the material's texture unchanged.
        switch(powerUpType)
        {
        case PowerUpType.DropWall:
            material.mainTexture = textureDropWall;
            break;
        case PowerUpType.Jump:
            material.mainTexture = textureJump;
            break;
        case PowerUpType.Map:
            material.mainTexture = textureMap;
            break;
        case PowerUpType.ShootWall:
            material.mainTexture = textureShootWall;
            break;
        case PowerUpType.SloMo:
            material.mainTexture = textureSloMo;
            break;
        case PowerUpType.SlowDown:
            material.mainTexture = textureSlowDown;
            break;
        case PowerUpType.Smoke:
            material.mainTexture = textureSmoke;
            break;
        case PowerUpType.SpeedUp:
            material.mainTexture = textureSpeedUp;
            break;
        }
    }

    public void Activate()
    {
        // Activate on demand
        SoundManager.Instance.Play(powerUpSound);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnPowerUpCollected()
    {
        StartCoroutine(PowerUpCollected());
    }

    IEnumerator PowerUpCollected()
    {
        myLight.color = new Color(0, 0, 0, 0);
        myLight.intensity = 0;

        particleEmitter.minEnergy = .5f;
        particleEmitter.maxEnergy = .5f;

        particleEmitter.emit = false;

        ParticleAnimator particles = (ParticleAnimator)GetComponent(typeof(ParticleAnimator));
        particles.force = new Vector3(0, -20, 0);
        particles.sizeGrow = 0;
        particles.doesAnimateColor = false;

        // Moves the collider 5 units below the pickup and sets its radius to 0, so it can no
        // longer be touched during the animation.
        SphereCollider sphereCollider = (SphereCollider)collider;
        sphereCollider.center = new Vector3(0, -5, 0);
        sphereCollider.radius = 0;

        // Turning kinematic off hands the icon to physics. VelocityChange ignores mass, so it
        // always leaves at 8 units per second upward.
        icon.rigidbody.isKinematic = false;
        icon.rigidbody.AddForce(0, 8, 0, ForceMode.VelocityChange);
        icon.rigidbody.WakeUp();

        SoundManager.Instance.Play(powerUpPickUp);

        SoundManager.Instance.Stop(powerUpSound);

        yield return new WaitForSeconds(.2f);

        myLight.enabled = false;

        yield return new WaitForSeconds(1);

        // Polls every 0.3 seconds until physics puts the icon to sleep; with the two waits above,
        // removal comes no sooner than about 1.2 seconds after collection.
        while(! icon.rigidbody.IsSleeping())
        {
            yield return new WaitForSeconds(.3f);
        }


        icon.active = false;

        // The explosion spawns where the icon came to rest.
        Transform powerUpParticles = (Transform)Instantiate(powerUpExplosion, icon.transform.position, icon.transform.rotation);

        AudioSource sound = (AudioSource)powerUpParticles.GetComponent(typeof(AudioSource));
        SoundManager.Instance.Play(sound);

        Destroy(gameObject);
    }

}
