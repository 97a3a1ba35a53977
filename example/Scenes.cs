/*
 * Builds the two scenes in code, as builder methods that Register hands to the engine under the
 * names Startup and Arena_01; Program calls Register and then loads Startup by name. BuildStartup
 * creates the main camera, MainConfig, NetworkManager, SoundManager and SimpleChat, and links them
 * to one another. BuildArena creates the floor and walls, six cameras, the cycle and team prefabs,
 * LevelStatus with spawn points and one power-up per enum value, the HUD and a statue. Small
 * private helpers build the repeated pieces: placeholder textures, sounds, solids, child
 * transforms, cameras and particle bursts. StandaloneServer is read while a scene is built, so it
 * must be set before then; Program sets it from --server before calling Register.
 */
using System;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Builds the game's two scenes, Startup and Arena_01, in code, as the engine would load them
    /// from its scene files: every object with its components and fields set, prefabs in no scene.
    /// Every texture, sound and skin is a blank named placeholder.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// The Startup scene makes the headless standalone server.
        /// </summary>
        public static bool StandaloneServer;

        /// <summary>
        /// Registers Startup (index 0) and Arena_01 (index 1).
        /// </summary>
        public static void Register()
        {
            // The builders are passed as method groups and are not called here, so each one reads
            // StandaloneServer whenever it runs.
            Engine.RegisterScene("Startup", BuildStartup);
            Engine.RegisterScene("Arena_01", BuildArena);
        }

        public static void BuildStartup()
        {
            // Each call to Skin makes a new skin, so in this scene MainConfig and SimpleChat share
            // one instance, and the arena gets its own.
            GUISkin skin = Skin();

            GameObject cameraObject = new GameObject("Main Camera");
            cameraObject.AddComponent(typeof(Camera));
            cameraObject.AddComponent(typeof(AudioListener));
            cameraObject.transform.position = new Vector3(0, 1, -10);

            GameObject mainConfigObject = new GameObject("MainConfig");
            // MainConfig is built before NetworkManager and SimpleChat because both take a
            // reference to it.
            MainConfig mainConfig = (MainConfig)mainConfigObject.AddComponent(typeof(MainConfig));
            mainConfig.cameraMain = cameraObject;
            mainConfig.mySkin = skin;
            mainConfig.backdrop = Texture("backdrop");

            GameObject networkObject = new GameObject("NetworkManager");
            NetworkManager networkManager = (NetworkManager)networkObject.AddComponent(typeof(NetworkManager));
            networkManager.mainConfiguration = mainConfig;
            // isActiveServerBuild is always set, while isStandaloneServer follows the --server
            // flag.
            networkManager.isActiveServerBuild = true;
            networkManager.isStandaloneServer = StandaloneServer;

            GameObject soundObject = new GameObject("SoundManager");
            SoundManager soundManager = (SoundManager)soundObject.AddComponent(typeof(SoundManager));
            // Looping sounds get length zero; one-shot sounds get a finite clip length, here 1 s
            // for login and logout and 0.5 s for a chat message.
            soundManager.lobbyLoop = Sound(soundObject, "LobbyLoop", 0, true);
            soundManager.lobbyLoopWhilePlaying = Sound(soundObject, "LobbyLoopWhilePlaying", 0, true);
            soundManager.userLoggedIn = Sound(soundObject, "UserLoggedIn", 1, false);
            soundManager.userLoggedOut = Sound(soundObject, "UserLoggedOut", 1, false);
            soundManager.chatMsgArrived = Sound(soundObject, "ChatMsgArrived", 0.5f, false);
            // An empty array rather than null, so code that loops over it runs zero times.
            soundManager.audioSources = new AudioSource[0];

            GameObject chatObject = new GameObject("SimpleChat");
            SimpleChat chat = (SimpleChat)chatObject.AddComponent(typeof(SimpleChat));
            // The chat is given MainConfig's transform, not the component itself.
            chat.mainConfiguration = mainConfigObject.transform;
            chat.skin = skin;
            chat.startColor = Color.white;
            chat.maxColor = Color.yellow;
            chat.finalColor = Color.gray;
            chat.selfColor = Color.cyan;
            chat.networkColor = Color.green;
            chat.gameColor = Color.magenta;
            chat.flashUp = 0.5f;
            chat.flashDown = 2f;

            // This back reference can only be set once the chat exists, which leaves MainConfig
            // and SimpleChat pointing at each other.
            mainConfig.simpleChat = chat;
        }

        public static void BuildArena()
        {
            GUISkin skin = Skin();

            // The floor and the arena's boundary walls
            Solid("Floor", new Vector3(0, -0.5f, 0), new Vector3(400, 1, 400));
            // Each wall sits 200 from the centre, at the floor's edge, because the floor is 400
            // wide. The walls are 4 high and centred at y 2, so they span 0 to 4. That puts their
            // base at the floor's top face, which is at -0.5 + 1/2 = 0.
            Solid("ArenaWall North", new Vector3(0, 2, 200), new Vector3(400, 4, 1));
            Solid("ArenaWall South", new Vector3(0, 2, -200), new Vector3(400, 4, 1));
            Solid("ArenaWall East", new Vector3(200, 2, 0), new Vector3(1, 4, 400));
            Solid("ArenaWall West", new Vector3(-200, 2, 0), new Vector3(1, 4, 400));

            // The cameras
            GameObject mainCamera = CameraObject("Main Camera", true);
            // The main camera is the only camera built active. It gets the side-follow script and
            // the explosion effect.
            SmoothFollowSide follow = (SmoothFollowSide)mainCamera.AddComponent(typeof(SmoothFollowSide));
            ExplosionEffect(mainCamera);

            // These cameras start inactive; LevelStatus receives them below through their Camera
            // components.
            GameObject mapCamera = CameraObject("Map Camera", false);
            mapCamera.AddComponent(typeof(SmoothFollowMap));
            GameObject jumpCamera = CameraObject("Jump Camera", false);
            jumpCamera.AddComponent(typeof(SmoothJumpCam));
            GameObject blackCamera = CameraObject("Black Camera", false);
            GameObject cutSceneCamera = CameraObject("CutScene Camera", false);
            GameObject overviewCamera = CameraObject("Overview Camera", false);
            // The overview camera sits 250 up and 250 back and looks at the centre, which gives a
            // 45° downward view.
            overviewCamera.transform.position = new Vector3(0, 250, -250);
            overviewCamera.transform.LookAt(Vector3.zero);

            // The prefabs
            Transform cyclePrefab = CyclePrefab();
            // Both team prefabs share one cycle prefab and differ only in isPlayersTeam.
            Transform teamPrefab = TeamPrefab("Team", cyclePrefab, false);
            Transform teamSinglePrefab = TeamPrefab("TeamSingle", cyclePrefab, true);

            // The level
            GameObject levelObject = new GameObject("LevelStatus");
            LevelStatus level = (LevelStatus)levelObject.AddComponent(typeof(LevelStatus));
            // AddSound puts the music directly on the LevelStatus object, with no child object.
            AddSound(levelObject, "ArenaMusic", 0, true);
            level.cameraMain = (Camera)mainCamera.GetComponent(typeof(Camera));
            level.cameraMap = (Camera)mapCamera.GetComponent(typeof(Camera));
            level.cameraJump = (Camera)jumpCamera.GetComponent(typeof(Camera));
            level.cameraBlack = (Camera)blackCamera.GetComponent(typeof(Camera));
            level.cameraCutScene = (Camera)cutSceneCamera.GetComponent(typeof(Camera));
            level.cameraOverview = (Camera)overviewCamera.GetComponent(typeof(Camera));
            level.mySkin = skin;
            // The HUD is switched off on the headless standalone server.
            level.disableHUD = StandaloneServer;
            level.teamPrefab = teamPrefab;
            level.teamSinglePrefab = teamSinglePrefab;
            level.players = new CycleParameters[0];
            // Twenty wall colours: seven named constants followed by thirteen mixed ones.
            level.wallColors = new Color[] { Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta, Color.white, new Color(1, 0.5f, 0), new Color(0.5f, 1, 0.5f), new Color(0.5f, 0.5f, 1), new Color(1, 0.5f, 1), new Color(0.8f, 0.8f, 0.3f), new Color(0.3f, 0.8f, 0.8f), new Color(0.9f, 0.6f, 0.6f), new Color(0.6f, 0.9f, 0.6f), new Color(0.6f, 0.6f, 0.9f), new Color(1, 1, 0.5f), new Color(0.5f, 1, 1), new Color(1, 0.7f, 0.2f), new Color(0.7f, 0.2f, 1) };

            GameObject spawnSound = new GameObject("SpawnBackgroundSound");
            AddSound(spawnSound, "SpawnBackground", 0, true);
            // The spawn sound has its own object, and LevelStatus keeps its transform.
            level.spawnBackgroundSound = spawnSound.transform;

            // There are four points, each 150 from the centre on an axis. Each yaw faces the
            // centre: the point at z -150 has yaw 0 and so faces +z, and the point at x 150 has
            // yaw 270 and so faces -x.
            level.teamSpawnPoints = new Transform[]
            {
                Point("TeamSpawnPoint 1", new Vector3(0, 0, -150), 0),
                Point("TeamSpawnPoint 2", new Vector3(0, 0, 150), 180),
                Point("TeamSpawnPoint 3", new Vector3(-150, 0, 0), 90),
                Point("TeamSpawnPoint 4", new Vector3(150, 0, 0), 270)
            };

            // The power-ups, one of each type
            Array types = Enum.GetValues(typeof(PowerUp.PowerUpType));
            // The array's length follows the enum, so adding a value to the enum adds a power-up.
            level.powerUps = new PowerUp[types.Length];
            for (int i = 0; i < types.Length; i++)
            {
                // Power-ups are spread evenly on a circle of radius 60. For example, with four
                // types the angles are 0, 90, 180 and 270. Rotating (0,0,60) by 90° about y gives
                // (60,0,0).
                float angle = i * 360f / types.Length;
                Vector3 position = Quaternion.Euler(0, angle, 0) * new Vector3(0, 0, 60);
                level.powerUps[i] = PowerUpObject((PowerUp.PowerUpType)types.GetValue(i), position);
            }

            // The HUD
            GameObject hudObject = new GameObject("HUDPowerUps");
            HUDPowerUps hud = (HUDPowerUps)hudObject.AddComponent(typeof(HUDPowerUps));
            hud.textureDropWall = Texture("HUD DropWall");
            hud.textureJump = Texture("HUD Jump");
            hud.textureShoot = Texture("HUD Shoot");
            hud.textureMap = Texture("HUD Map");
            hud.textureSpeedUp = Texture("HUD SpeedUp");
            hud.textureSlowDown = Texture("HUD SlowDown");
            hud.textureSmoke = Texture("HUD Smoke");
            hud.textureSloMo = Texture("HUD SloMo");
            // The loop fills whatever length hud.numbers already has, so that field must be
            // non-null; slot i gets the texture "Digit i".
            for (int i = 0; i < hud.numbers.Length; i++)
            {
                hud.numbers[i] = Texture("Digit " + i);
            }

            // A statue in the cycles' colour
            GameObject statueWall = Solid("Statue Base", new Vector3(0, 2, 0), new Vector3(4, 4, 4));
            // Solid added a MeshRenderer, so renderer is present here and the base can be
            // coloured.
            statueWall.renderer.material.color = Color.cyan;
            GameObject statue = new GameObject("Statue");
            statue.transform.position = new Vector3(0, 6, 0);
            statue.AddComponent(typeof(MeshRenderer));
            // The statue has a renderer of its own, and SyncWallColor links it to the base's
            // transform.
            SyncWallColor sync = (SyncWallColor)statue.AddComponent(typeof(SyncWallColor));
            sync.parentWall = statueWall.transform;
        }

        private static GUISkin Skin()
        {
            GUISkin skin = new GUISkin();
            skin.name = "TRaceONSkin";
            // Position in this list matters: the code below reaches "errormsg" as index 4 and
            // "dead" as index 7.
            string[] names = { "mainmenutitle", "buttonPlayNow", "guititle", "bgtextfield", "errormsg", "systemmessagefont", "alive", "dead" };
            skin.customStyles = new GUIStyle[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                // Each custom style starts as a copy of the skin's label style and gets a named
                // placeholder font.
                GUIStyle style = new GUIStyle(skin.label);
                style.name = names[i];
                Font font = new Font();
                font.name = names[i] + " font";
                style.font = font;
                skin.customStyles[i] = style;
            }
            // If the names array is reordered, these two colour changes land on the wrong styles.
            skin.customStyles[4].normal.textColor = Color.red;
            skin.customStyles[7].normal.textColor = Color.gray;
            return skin;
        }

        private static Texture2D Texture(string name)
        {
            // A 1 × 1 blank texture carrying only a name.
            Texture2D texture = new Texture2D(1, 1);
            texture.name = name;
            return texture;
        }

        /// <summary>
        /// A sound on a child of its own; a length of zero plays until stopped.
        /// </summary>
        private static AudioSource Sound(GameObject parent, string name, float length, bool loop)
        {
            // The child sits at zero local offset, so the sound plays from its parent's place; it
            // takes the clip's name.
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            child.transform.localPosition = Vector3.zero;
            return AddSound(child, name, length, loop);
        }

        private static AudioSource AddSound(GameObject target, string name, float length, bool loop)
        {
            AudioSource source = (AudioSource)target.AddComponent(typeof(AudioSource));
            AudioClip clip = new AudioClip();
            clip.name = name;
            // A length of zero marks a sound that plays until stopped, matching the loop flag the
            // callers pass with it.
            clip.length = length;
            source.clip = clip;
            source.loop = loop;
            return source;
        }

        private static GameObject Solid(string name, Vector3 position, Vector3 size)
        {
            GameObject solid = new GameObject(name);
            solid.transform.position = position;
            // The size becomes the transform's scale, and the box collider and mesh renderer are
            // added to that scaled object.
            solid.transform.localScale = size;
            solid.AddComponent(typeof(BoxCollider));
            solid.AddComponent(typeof(MeshRenderer));
            // The server names what a cycle crashed into by its view
            solid.AddComponent(typeof(NetworkView));
            return solid;
        }

        private static Transform Point(string name, Vector3 position, float yaw)
        {
            GameObject point = new GameObject(name);
            point.transform.position = position;
            // Only yaw is applied, so spawn points stay level.
            point.transform.rotation = Quaternion.Euler(0, yaw, 0);
            return point.transform;
        }

        private static Transform Child(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            child.transform.localPosition = localPosition;
            // Identity local rotation makes a child face the same way as its parent.
            child.transform.localRotation = Quaternion.identity;
            return child.transform;
        }

        private static GameObject CameraObject(string name, bool active)
        {
            GameObject cameraObject = new GameObject(name);
            cameraObject.AddComponent(typeof(Camera));
            cameraObject.AddComponent(typeof(AudioListener));
            // Cameras built inactive can still be fetched later with GetComponent through the
            // returned object.
            cameraObject.active = active;
            return cameraObject;
        }

        private static void ExplosionEffect(GameObject cameraObject)
        {
            ExplosionCamera effect = (ExplosionCamera)cameraObject.AddComponent(typeof(ExplosionCamera));
            // The own and opponent settings come in matching pairs. The own explosion uses the
            // larger maxima: glow 10 against 4, blur spread 3 against 1.5 and motion blur 0.9
            // against 0.5.
            effect.ownExplosionDamping = 1.5f;
            effect.ownExplosionGlowTintDamping = 1f;
            effect.opponentExplosionDamping = 3f;
            effect.opponentExplosionGlowTintDamping = 2f;
            effect.switchOffThreshold = 0.05f;
            effect.ownExplosionColor = new Color(1, 0.6f, 0.2f);
            effect.ownMaxGlowIntensity = 10f;
            effect.ownMaxBlurSpread = 3f;
            effect.ownMaxMotionBlurAmount = 0.9f;
            effect.opponentExplosionColor = new Color(1, 0.9f, 0.6f);
            effect.opponentMaxGlowIntensity = 4f;
            effect.opponentMaxBlurSpread = 1.5f;
            effect.opponentMaxMotionBlurAmount = 0.5f;
        }

        /// <summary>
        /// A one-shot burst that removes itself when its particles are gone.
        /// </summary>
        private static GameObject Burst(string name, float seconds)
        {
            GameObject burst = new GameObject(name);
            ParticleEmitter emitter = (ParticleEmitter)burst.AddComponent(typeof(ParticleEmitter));
            emitter.oneShot = true;
            // Equal minimum and maximum energy give every particle exactly the given number of
            // seconds. The burst's sound gets the same length.
            emitter.minEnergy = seconds;
            emitter.maxEnergy = seconds;
            ParticleAnimator animator = (ParticleAnimator)burst.AddComponent(typeof(ParticleAnimator));
            animator.autodestruct = true;
            // The particles' renderer: the screen shows the burst while it lives
            burst.AddComponent(typeof(MeshRenderer));
            AddSound(burst, name, seconds, false);
            return burst;
        }

        private static Transform CyclePrefab()
        {
            // The light wall is a thin slab, scaled to 0.01 along z, and its box collider is given
            // its own size.
            GameObject wall = new GameObject("LightWall");
            wall.AddComponent(typeof(WallTimer));
            wall.AddComponent(typeof(MeshRenderer));
            BoxCollider wallCollider = (BoxCollider)wall.AddComponent(typeof(BoxCollider));
            wallCollider.size = new Vector3(0.2f, 1.6f, 1);
            wall.transform.localScale = new Vector3(1, 1, 0.01f);
            // Each prefab is marked only after all its components and fields are set.
            Engine.MarkPrefab(wall);

            GameObject joint = new GameObject("LightWallJoint");
            joint.AddComponent(typeof(WallTimer));
            joint.AddComponent(typeof(MeshRenderer));
            joint.transform.localScale = new Vector3(0.2f, 1.6f, 0.2f);
            Engine.MarkPrefab(joint);

            GameObject explosion = Burst("CycleExplosion", 3f);
            Engine.MarkPrefab(explosion);

            GameObject projectile = new GameObject("Projectile");
            Projectile shot = (Projectile)projectile.AddComponent(typeof(Projectile));
            projectile.AddComponent(typeof(NetworkView));
            BoxCollider shotCollider = (BoxCollider)projectile.AddComponent(typeof(BoxCollider));
            // The projectile's collider is a trigger.
            shotCollider.isTrigger = true;
            shotCollider.size = new Vector3(0.5f, 0.5f, 1);
            shot.myParticleEmitter = (ParticleEmitter)projectile.AddComponent(typeof(ParticleEmitter));
            projectile.AddComponent(typeof(MeshRenderer));
            shot.lightSource = (Light)projectile.AddComponent(typeof(Light));
            shot.soundBounce = Sound(projectile, "ProjectileBounce", 0.5f, false);
            shot.soundExplosionNormal = Sound(projectile, "ProjectileExplosion", 1, false);
            shot.soundExplosionWall = Sound(projectile, "ProjectileExplosionWall", 1, false);
            shot.soundProjectileFly = Sound(projectile, "ProjectileFly", 0, true);
            shot.soundWallShoot = Sound(projectile, "WallShoot", 0.5f, false);
            Engine.MarkPrefab(projectile);

            GameObject cycle = new GameObject("Cycle");
            cycle.AddComponent(typeof(CycleParameters));
            MoveCycleDigitally move = (MoveCycleDigitally)cycle.AddComponent(typeof(MoveCycleDigitally));
            // Movement starts disabled in the prefab.
            move.enabled = false;
            CycleCollisions collisions = (CycleCollisions)cycle.AddComponent(typeof(CycleCollisions));
            CycleAI ai = (CycleAI)cycle.AddComponent(typeof(CycleAI));
            AddSound(cycle, "Engine", 0, true);
            BoxCollider trigger = (BoxCollider)cycle.AddComponent(typeof(BoxCollider));
            trigger.isTrigger = true;
            trigger.size = new Vector3(1, 1, 2.5f);
            cycle.AddComponent(typeof(MeshRenderer));

            // The reference point is 1.5 behind the pivot and 0.2 above it, and it carries the
            // turn sound.
            Transform reference = Child(cycle, "ReferencePoint", new Vector3(0, 0.2f, -1.5f));
            AddSound(reference.gameObject, "Turn", 0.3f, false);
            CycleParameters parameters = (CycleParameters)cycle.GetComponent(typeof(CycleParameters));
            parameters.cameraReference = Child(cycle, "CameraReference", new Vector3(0, 0.5f, 0));
            // The shot start point is 3 ahead of the pivot and 0.5 up.
            ai.refPointFront2Medium = Child(cycle, "RefPointFront2Medium", new Vector3(0, 0.5f, 3));
            move.referenceObject = reference;
            move.wallObject = wall.transform;
            move.wallJointObject = joint.transform;
            move.projectile = projectile.transform;
            move.jumpSound = Sound(cycle, "Jump", 1, false);
            move.smokeSound = Sound(cycle, "Smoke", 0, true);
            GameObject smoke = Child(cycle, "Smoke", new Vector3(0, 0.5f, -1)).gameObject;
            move.smokeGenerator = (ParticleEmitter)smoke.AddComponent(typeof(ParticleEmitter));
            // Smoke emission starts off.
            move.smokeGenerator.emit = false;
            collisions.explosion = explosion.transform;
            // The cycle is marked last, after every prefab it refers to (wall, joint, projectile
            // and explosion) has been built and marked.
            Engine.MarkPrefab(cycle);
            return cycle.transform;
        }

        private static Transform TeamPrefab(string name, Transform cyclePrefab, bool isPlayersTeam)
        {
            GameObject team = new GameObject(name);
            TRaceONTeam script = (TRaceONTeam)team.AddComponent(typeof(TRaceONTeam));
            script.cyclePrefab = cyclePrefab;
            script.isPlayersTeam = isPlayersTeam;
            script.teamSpawnCameras = new Camera[2];
            for (int i = 0; i < script.teamSpawnCameras.Length; i++)
            {
                // Two spawn cameras sit at x -25 and 25, 12 up and 20 back. Each is aimed at the
                // team's origin as it stands at build time.
                Transform spot = Child(team, "SpawnCamera " + (i + 1), new Vector3(i == 0 ? -25 : 25, 12, -20));
                spot.LookAt(team.transform.position);
                GameObject cameraObject = spot.gameObject;
                script.teamSpawnCameras[i] = (Camera)cameraObject.AddComponent(typeof(Camera));
                cameraObject.AddComponent(typeof(AudioListener));
                ExplosionEffect(cameraObject);
            }
            script.teamSpawnPoints = new Transform[5];
            for (int i = 0; i < script.teamSpawnPoints.Length; i++)
            {
                // The five points are spaced 8 apart along x: i 0 gives -16, i 2 gives 0 and i 4
                // gives 16, all at height 0.6.
                script.teamSpawnPoints[i] = Child(team, "SpawnPoint " + (i + 1), new Vector3((i - 2) * 8, 0.6f, 0));
            }
            Engine.MarkPrefab(team);
            return team.transform;
        }

        private static PowerUp PowerUpObject(PowerUp.PowerUpType type, Vector3 position)
        {
            // The object's name includes the enum value, so each power-up has a distinct name.
            GameObject holder = new GameObject("PowerUp " + type);
            holder.transform.position = position;
            PowerUp powerUp = (PowerUp)holder.AddComponent(typeof(PowerUp));
            powerUp.powerUpType = type;
            SphereCollider sphere = (SphereCollider)holder.AddComponent(typeof(SphereCollider));
            sphere.isTrigger = true;
            // The pick-up trigger is a sphere of radius 2, centred 1 above the holder.
            sphere.radius = 2;
            sphere.center = new Vector3(0, 1, 0);
            powerUp.myLight = (Light)holder.AddComponent(typeof(Light));
            holder.AddComponent(typeof(ParticleEmitter));
            holder.AddComponent(typeof(ParticleAnimator));
            // The hum sits on the holder itself, while the pick-up and bounce sounds each get a
            // child.
            powerUp.powerUpSound = AddSound(holder, "PowerUpHum", 0, true);
            powerUp.powerUpPickUp = Sound(holder, "PowerUpPickUp", 1, false);
            powerUp.powerUpBounce = Sound(holder, "PowerUpBounce", 0.3f, false);

            GameObject icon = Child(holder, "Icon", new Vector3(0, 1.5f, 0)).gameObject;
            icon.AddComponent(typeof(MeshRenderer));
            Rigidbody body = (Rigidbody)icon.AddComponent(typeof(Rigidbody));
            // The icon has a kinematic rigidbody and a box collider.
            body.isKinematic = true;
            icon.AddComponent(typeof(BoxCollider));
            PowerUpCollision bounce = (PowerUpCollision)icon.AddComponent(typeof(PowerUpCollision));
            // The icon's collision script plays the same bounce source the power-up holds.
            bounce.powerUpBounce = powerUp.powerUpBounce;
            powerUp.icon = icon;

            // Each power-up builds and marks its own 1.5 s explosion burst prefab.
            GameObject burst = Burst("PowerUpExplosion", 1.5f);
            Engine.MarkPrefab(burst);
            powerUp.powerUpExplosion = burst.transform;

            powerUp.textureDropWall = Texture("PowerUp DropWall");
            powerUp.textureJump = Texture("PowerUp Jump");
            powerUp.textureMap = Texture("PowerUp Map");
            powerUp.textureShootWall = Texture("PowerUp ShootWall");
            powerUp.textureSloMo = Texture("PowerUp SloMo");
            powerUp.textureSlowDown = Texture("PowerUp SlowDown");
            powerUp.textureSmoke = Texture("PowerUp Smoke");
            powerUp.textureSpeedUp = Texture("PowerUp SpeedUp");
            return powerUp;
        }
    }
}
