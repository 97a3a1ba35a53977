// Stand-in for the engine's scripting API (not the engine itself): the engine's own components as
// plain value holders. Nothing is drawn or heard; a sound only knows whether it is playing.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A blank, named texture.
    /// </summary>
    public class Texture : Object
    {
        public int width;
        public int height;
    }

    /// <summary>
    /// A blank, named 2D texture.
    /// </summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>
    /// A colour and a texture for a renderer.
    /// </summary>
    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
        }
    }

    /// <summary>
    /// Shows an object with its material (here: the material's colour is what "objects" prints).
    /// </summary>
    public class Renderer : Component
    {
        public bool enabled = true;
        private Material ownMaterial = new Material();

        public Material material
        {
            get { return ownMaterial; }
            set { ownMaterial = value; }
        }

    }

    /// <summary>
    /// A renderer of a mesh.
    /// </summary>
    public class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// A camera; the stand-in draws nothing, so it only holds its settings.
    /// </summary>
    public class Camera : Behaviour
    {
    }

    /// <summary>
    /// Where the sound is heard; only switched on and off.
    /// </summary>
    public class AudioListener : Behaviour
    {
    }

    /// <summary>
    /// A light's settings.
    /// </summary>
    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public bool attenuate = true;
    }

    /// <summary>
    /// A blank, named sound of a given length in seconds; zero plays until stopped.
    /// </summary>
    public class AudioClip : Object
    {
        public float length;
    }

    /// <summary>
    /// A sound source: Play, Stop and whether it plays. Without a clip (or with a looping one) it
    /// plays until stopped; a clip ends after its length.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        private bool playing;
        private float startedAt;

        public bool isPlaying
        {
            get
            {
                if (!playing)
                {
                    return false;
                }
                if (clip == null || loop || clip.length <= 0)
                {
                    return true;
                }
                return Time.time - startedAt < clip.length / Math.Max(0.01f, Math.Abs(pitch));
            }
        }

        public void Play()
        {
            playing = true;
            startedAt = Time.time;
        }

        public void Stop()
        {
            playing = false;
        }

        internal override void CopyTo(Component clone, Func<object, object> remap)
        {
            base.CopyTo(clone, remap);
            ((AudioSource)clone).playing = false;
        }
    }

    /// <summary>
    /// A particle emitter's settings.
    /// </summary>
    public class ParticleEmitter : Component
    {
        public bool emit = true;
        public bool oneShot;
        public float minEnergy = 1f;
        public float maxEnergy = 1f;
        public float minEmission = 10f;
        public float maxEmission = 10f;
        public Vector3 rndVelocity;
    }

    /// <summary>
    /// A particle animator's settings.
    /// </summary>
    public class ParticleAnimator : Component
    {
        public Vector3 force;
        public float sizeGrow;
        public bool doesAnimateColor = true;
        public bool autodestruct;
        private float bornAt = Time.time;

        internal override void CopyTo(Component clone, Func<object, object> remap)
        {
            ((ParticleAnimator)clone).bornAt = Time.time;
        }

        /// <summary>
        /// An autodestructing animator removes its object once a one-shot emitter's particles
        /// have lived their energy out.
        /// </summary>
        internal static void Autodestruct()
        {
            foreach (GameObject go in Engine.LiveObjects())
            {
                ParticleAnimator animator = (ParticleAnimator)go.GetComponent(typeof(ParticleAnimator));
                ParticleEmitter emitter = (ParticleEmitter)go.GetComponent(typeof(ParticleEmitter));
                if (animator != null && animator.autodestruct && emitter != null && emitter.oneShot
                    && Time.time - animator.bornAt >= emitter.maxEnergy)
                {
                    Object.Destroy(go);
                }
            }
        }
    }
}
