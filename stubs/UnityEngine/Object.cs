// Stand-in for the engine's scripting API (not the engine itself): objects, game objects,
// components and scripts. Instantiate clones a whole object tree; a destroyed object equals null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything the engine keeps. A destroyed object compares equal to null.
    /// </summary>
    public class Object
    {
        private static int idCounter;
        private string objectName = "";
        internal bool destroyed;
        internal readonly int id = ++idCounter;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        internal static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Engine.Instantiate(original, position, rotation);
        }

        /// <summary>
        /// The object goes at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Engine.Destroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if (go != null)
            {
                go.transform.root.gameObject.keptOnLoad = true;
            }
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (!go.active)
                {
                    continue;
                }
                if (type.IsAssignableFrom(typeof(GameObject)))
                {
                    found.Add(go);
                    continue;
                }
                foreach (Component c in go.components)
                {
                    if (type.IsInstanceOfType(c) && !c.destroyed)
                    {
                        found.Add(c);
                    }
                }
            }
            return found.ToArray();
        }
    }

    /// <summary>
    /// How SendMessage treats an object with no receiver.
    /// </summary>
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    /// <summary>
    /// An object in a scene (or in a prefab): a name, a transform and its components.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool isPrefab;
        internal bool keptOnLoad;
        internal int order;
        private bool activeSelf = true;
        private Transform myTransform;

        public GameObject(string name)
        {
            this.name = name;
            Engine.Register(this);
            myTransform = (Transform)AddComponent(typeof(Transform));
        }

        public Transform transform
        {
            get { return myTransform; }
        }

        /// <summary>
        /// An inactive object gets no messages; its scripts wake when it first turns active.
        /// </summary>
        public bool active
        {
            get { return activeSelf; }
            set
            {
                activeSelf = value;
                if (value)
                {
                    Engine.AwakeObject(this);
                }
            }
        }

        public Renderer renderer
        {
            get { return (Renderer)GetComponent(typeof(Renderer)); }
        }

        public Rigidbody rigidbody
        {
            get { return (Rigidbody)GetComponent(typeof(Rigidbody)); }
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in req.Types())
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        /// <summary>
        /// Calls the method on every script of this object that has it, public or not.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            object[] args = value == null ? new object[0] : new object[] { value };
            bool received = Engine.SendToObject(this, methodName, args);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError(string.Format("SendMessage {0} has no receiver!", methodName));
            }
        }
    }

    /// <summary>
    /// A part of a game object.
    /// </summary>
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        public NetworkView networkView
        {
            get { return (NetworkView)GetComponent(typeof(NetworkView)); }
        }

        public Renderer renderer
        {
            get { return (Renderer)GetComponent(typeof(Renderer)); }
        }

        public Collider collider
        {
            get { return (Collider)GetComponent(typeof(Collider)); }
        }

        public Rigidbody rigidbody
        {
            get { return (Rigidbody)GetComponent(typeof(Rigidbody)); }
        }

        public ParticleEmitter particleEmitter
        {
            get { return (ParticleEmitter)GetComponent(typeof(ParticleEmitter)); }
        }

        public Component GetComponent(Type type)
        {
            return owner.GetComponent(type);
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)owner.GetComponent(typeof(T));
        }

        /// <summary>
        /// Copies the engine's own state of this component onto a clone; references into the
        /// cloned tree are mapped by remap.
        /// </summary>
        internal virtual void CopyTo(Component clone, Func<object, object> remap)
        {
        }
    }

    /// <summary>
    /// A component that can be switched on and off.
    /// </summary>
    public class Behaviour : Component
    {
        internal bool isEnabled = true;
        internal bool awoken;
        internal bool started;

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        internal override void CopyTo(Component clone, Func<object, object> remap)
        {
            ((Behaviour)clone).isEnabled = isEnabled;
        }
    }

    /// <summary>
    /// The base of every script: gets the engine's messages by name and runs coroutines.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs the routine up to its first yield now, and on from there each frame.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }
    }

    /// <summary>
    /// A running coroutine; yielding it waits until it ends.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal bool finished;
        internal int yieldFrame;
        internal float resumeAt;
    }

    /// <summary>
    /// Base of the things a coroutine may yield.
    /// </summary>
    public class YieldInstruction
    {
    }

    /// <summary>
    /// Resumes the coroutine after this many seconds of game time.
    /// </summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// Resumes the coroutine after this frame's drawing.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// Components that AddComponent adds first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        private Type type0;
        private Type type1;
        private Type type2;

        public RequireComponent(Type requiredComponent)
        {
            type0 = requiredComponent;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
        {
            type0 = requiredComponent;
            type1 = requiredComponent2;
            type2 = requiredComponent3;
        }

        internal Type[] Types()
        {
            return new Type[] { type0, type1, type2 };
        }
    }

    /// <summary>
    /// Where a script shows in the editor's menu; nothing here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    /// <summary>
    /// Marks a method that may be called over the network.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RPC : Attribute
    {
    }

    /// <summary>
    /// A private field that clones copy.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
