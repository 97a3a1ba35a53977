using UnityEngine;
using System.Collections;

public class Projectile : MonoBehaviour {
	
	private static readonly JCsLogger log = new JCsLogger(typeof(Projectile));

	public ParticleEmitter myParticleEmitter;
	public Light lightSource;
	public AudioSource soundBounce;
	public AudioSource soundExplosionNormal;
	public AudioSource soundExplosionWall;
	public AudioSource soundProjectileFly;
	public AudioSource soundWallShoot;
	public float velocity = 65;
	public float acceleration = 10;
	public float lifeTimeSeconds = 4;
	public float explosionTime = 0.1f;	
	public float timeToDestroy = 4;
	public float upOnExplosion = 20;
	public float explosionBlastMin = 10000;
	public float explosionBlastMax = 20000;
	
	
	// is set in ShootProjectile
	private PlayerData owner;
	public PlayerData Owner {
		get { return owner; }
	}
	
	private Transform myTransform;
	
	private float upVelocity;
	
	private bool hasExploded;
	
	/// <summary>
	/// Initialize this instance.
	/// </summary>
	void Start () {
		this.myTransform = transform;
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update() {
		
		float distTraveled = this.velocity * Time.deltaTime;
		// upVelocity stays zero until the explosion sets it to upOnExplosion.
		float upTraveled = this.upVelocity * Time.deltaTime;

		myTransform.Translate(0,upTraveled,distTraveled);
		
		// Mathf.Sign keeps the speed growing in whichever direction the shot flies, so after a
		// bounce it speeds up backwards: -65 becomes -75 after one second at acceleration 10.
		velocity += Mathf.Sign(velocity) * acceleration * Time.deltaTime;
	}
	
    void OnTriggerEnter(Collider collider) {
		log.DebugFormat("Registering collision with {0}", collider.name);
		
		// simply ignore projectile if it collides with a powerup or with a powerup collision sphere
		if(collider.GetComponent(typeof(PowerUp)) != null || collider.GetComponent(typeof(PowerUpCollision)) != null ) {
			return;
		}
		
		// Only the standalone server and offline games act on triggers. Networked clients wait for
		// the RPCs, so every hit is decided in one place.
		if(GameData.Instance.IsNetworkActive && GameData.Instance.IsStandaloneServer) {
			this.HandleCollision(collider);
			// The position is sent before the hit so clients explode at the server's spot. A hit
			// collider with no NetworkView has no viewID to send, so clients just explode.
			networkView.RPC("RPCHandlePosUpdate", RPCMode.Others, this.myTransform.position);
			if(collider.networkView != null) {
				networkView.RPC("RPCHandleCollision", RPCMode.Others, collider.networkView.viewID);
			} else {
				networkView.RPC("Explode", RPCMode.Others, false);
			}
			return;
		}
		
		if(!GameData.Instance.IsNetworkActive) {
			this.HandleCollision(collider);
		}
	}
	
	[RPC]
	public void RPCHandlePosUpdate(Vector3 position, NetworkMessageInfo nmi) {
		myTransform.position = position;
	}
	
	[RPC]
	public void RPCHandleCollision(NetworkViewID viewID) {
		NetworkView collisionNetworkView = NetworkView.Find(viewID);
		HandleCollision(collisionNetworkView.collider);
	}
	
	private void HandleCollision(Collider collider) {
		CycleParameters cycleParameters = (CycleParameters) collider.GetComponent(typeof(CycleParameters));
		WallTimer wallTimer = (WallTimer) collider.GetComponent(typeof(WallTimer));
		
		log.DebugFormat("Handling collision with {0}, cycleParameters = {1}, wallTimer = {2}", collider.name, cycleParameters, wallTimer);
		// see if we crashed into another cycle
		if (cycleParameters != null) {
			log.Debug("Check if bouncing");
			// The owner's own cycle never bounces the shot.
			if (cycleParameters.PlayerData != owner) {
				log.Debug("Is bouncing");
				// We bounce only if we hit a cycle, which is not the owner.
				SoundManager.Instance.Play(soundBounce);
				velocity = -velocity;
			}
		}
		
		// see if we hit a wall
		else if (wallTimer != null) {
			log.Debug("Removing wall immediately");
			wallTimer.RemoveImmediately();
			
			Explode(true);
		}
		
		else {
			log.Debug("Just crashed into some object...");
			Explode(false);
		}
	}

	public void ShootProjectile(PlayerData owner) {
		if(GameData.Instance.IsStandaloneServer) {
			networkView.RPC("RPCShootProjectile", RPCMode.Others, owner.UniqueID);
		}
		
		this.owner = owner;
		StartCoroutine(LifeTime());
		
		// Spielt Shoot Geräusch ab falls es nicht der Server ist	
		if(!GameData.Instance.IsStandaloneServer) {
			SoundManager.Instance.Play(soundWallShoot);
			SoundManager.Instance.Play(soundProjectileFly);
		}		
	}
	
	[RPC]
	public void RPCShootProjectile(string playerID) {
		// Only clients run this. The server already ran ShootProjectile when it sent the RPC.
		if(!GameData.Instance.IsStandaloneServer) {
			PlayerData player = NetworkManager.Instance.GetPlayer(playerID);
			ShootProjectile(player);
		}
	}
	
	private IEnumerator LifeTime() {
		yield return new WaitForSeconds(this.lifeTimeSeconds);
		// explode after a certain time
		Explode(false);
	}
	
	[RPC]
	public void Explode(bool hasHitWall) {
		// The lifetime timer and a collision can both call Explode; this flag makes the explosion
		// run only once.
		if (!hasExploded) {
			hasExploded = true;
			StartCoroutine(ExplodeCo(hasHitWall));
		}
	}
	
	private IEnumerator ExplodeCo(bool hasHitWall) {
		// stop any movement
		this.velocity = -0.01f * this.velocity;
		// The line above reverses the shot and keeps 1% of its speed (65 becomes -0.65), and
		// acceleration is zeroed so Update cannot speed it up again.
		this.acceleration = 0;
		this.upVelocity = upOnExplosion;
		
		// handle Explosion
		this.lightSource.intensity = 8.0f;
		this.lightSource.color = new Color(1,1,1,1);
		this.lightSource.range = 20;
		this.lightSource.attenuate = false;
		
		this.myParticleEmitter.minEmission = explosionBlastMin;
		this.myParticleEmitter.maxEmission = explosionBlastMax;
		this.myParticleEmitter.rndVelocity = new Vector3(50,50,50);
		
		//sound abspielen
		if (!hasHitWall)
			SoundManager.Instance.Play(soundExplosionNormal);
		else
			SoundManager.Instance.Play(soundExplosionWall);
		
		//sound ausschalten
		SoundManager.Instance.Stop(soundProjectileFly);
		
		yield return new WaitForSeconds(this.explosionTime);
		
		this.lightSource.enabled = false;
		this.myParticleEmitter.emit = false;
		
		// Light and emission stop after explosionTime (0.1 s), and the object is destroyed
		// timeToDestroy (4 s) later.
		yield return new WaitForSeconds(this.timeToDestroy);
		
		// destroy it!
		Destroy(this.gameObject);
	}
}
