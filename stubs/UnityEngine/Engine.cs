// Stand-in for the engine's scripting API (not the engine itself): the host's side of the engine.
// A host registers scenes, loads one and runs frames; each frame calls the scripts' messages in the
// engine's order. Nothing is drawn: the GUI is recorded (GUIHost) and the host prints it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's control of the stand-in: scenes, frames, prefabs and the log.
    /// Frame order: network messages, Start, Update, coroutines, LateUpdate, physics triggers,
    /// OnGUI, end-of-frame coroutines, destroys, a pending level load.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// The fixed game step of one frame, in seconds.
        /// </summary>
        public const float Step = 1f / 60f;

        private static readonly List<string> sceneNames = new List<string>();
        private static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<GameObject> prefabs = new List<GameObject>();
        private static readonly List<Behaviour> pendingAwake = new List<Behaviour>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<string, MethodInfo[]> methodCache = new Dictionary<string, MethodInfo[]>();
        private static int deferAwake;
        private static int creationCounter;
        private static string pendingLevel;
        private static bool quitRequested;

        /// <summary>
        /// Every line that Debug wrote, in order.
        /// </summary>
        public static readonly List<string> Log = new List<string>();

        /// <summary>
        /// Where Debug's lines are printed; null prints nothing.
        /// </summary>
        public static System.IO.TextWriter LogWriter = Console.Out;

        /// <summary>
        /// The errors that scripts threw, each once.
        /// </summary>
        public static readonly List<string> Errors = new List<string>();

        public static bool DebugBuild;
        public static bool HasQuit;
        internal static int loadedLevel;
        internal static string loadedLevelName = "";
        internal static float levelLoadTime;

        public static void RegisterScene(string name, Action build)
        {
            if (!sceneBuilders.ContainsKey(name))
            {
                sceneNames.Add(name);
            }
            sceneBuilders[name] = build;
        }

        internal static bool HasScene(string name)
        {
            return sceneBuilders.ContainsKey(name);
        }

        /// <summary>
        /// Forgets every object, coroutine, input and time, so a test starts anew (scenes stay).
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
            }
            objects.Clear();
            prefabs.Clear();
            pendingAwake.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            pendingLevel = null;
            quitRequested = false;
            HasQuit = false;
            deferAwake = 0;
            Log.Clear();
            Errors.Clear();
            Time.Reset();
            Input.Reset();
            Network.Reset();
            Physics.Reset();
            GUIHost.BeginFrame();
            GUIHost.EndFrame();
        }

        /// <summary>
        /// Marks an object tree as a prefab: in no scene, never awakened, updated or found.
        /// </summary>
        public static void MarkPrefab(GameObject prefab)
        {
            prefab.isPrefab = true;
            objects.Remove(prefab);
            if (prefab.transform.parent == null && !prefabs.Contains(prefab))
            {
                prefabs.Add(prefab);
            }
            foreach (Transform child in prefab.transform)
            {
                MarkPrefab(child.gameObject);
            }
        }

        /// <summary>
        /// The prefab with this name, as the network finds it.
        /// </summary>
        public static GameObject FindPrefab(string name)
        {
            foreach (GameObject prefab in prefabs)
            {
                if (prefab.name == name)
                {
                    return prefab;
                }
            }
            return null;
        }

        /// <summary>
        /// Destroys every object that is not kept and builds the named scene now.
        /// </summary>
        public static void LoadLevelNow(string name)
        {
            pendingLevel = null;
            foreach (GameObject go in new List<GameObject>(objects))
            {
                if (!go.transform.root.gameObject.keptOnLoad)
                {
                    go.destroyed = true;
                    foreach (Component c in go.components)
                    {
                        c.destroyed = true;
                    }
                    objects.Remove(go);
                }
            }
            prefabs.Clear();
            coroutines.RemoveAll(delegate(Coroutine co) { return co.owner.destroyed || co.owner.gameObject.destroyed; });
            loadedLevel = sceneNames.IndexOf(name);
            loadedLevelName = name;
            levelLoadTime = Time.time;
            int firstOrder = creationCounter;
            deferAwake++;
            try
            {
                sceneBuilders[name]();
            }
            finally
            {
                deferAwake--;
            }
            List<GameObject> built = new List<GameObject>();
            foreach (GameObject go in objects)
            {
                if (go.order >= firstOrder)
                {
                    built.Add(go);
                }
            }
            Network.AssignSceneViews(loadedLevel, built);
            AwakePending();
            ProcessDestroys();
        }

        /// <summary>
        /// Runs one frame.
        /// </summary>
        public static void Frame()
        {
            Time.Advance();
            Input.BeginFrame();
            Network.Poll();

            foreach (Behaviour b in Scripts())
            {
                if (!b.started && b.isEnabled && b.awoken)
                {
                    b.started = true;
                    SendToComponent(b, "Start", new object[0]);
                }
            }
            SendToEnabled("Update");
            RunCoroutines(false);
            SendToEnabled("LateUpdate");
            // Trigger contacts are checked here, once per frame and after LateUpdate. Unity
            // instead runs physics and sends its trigger messages in the fixed-time step, before
            // Update.
            Physics.Step();

            GUIHost.BeginFrame();
            Event.SetForFrame(Input.FirstKeyDown());
            SendToEnabled("OnGUI");
            GUIHost.EndFrame();

            RunCoroutines(true);
            ParticleAnimator.Autodestruct();
            ProcessDestroys();

            if (quitRequested)
            {
                Shutdown();
            }
            else if (pendingLevel != null)
            {
                LoadLevelNow(pendingLevel);
            }
        }

        /// <summary>
        /// Tells every script that the program ends (OnApplicationQuit), once.
        /// </summary>
        public static void Shutdown()
        {
            if (HasQuit)
            {
                return;
            }
            HasQuit = true;
            Broadcast("OnApplicationQuit", new object[0]);
            Network.Disconnect();
        }

        internal static void RequestQuit()
        {
            quitRequested = true;
        }

        internal static void RequestLevel(string name)
        {
            pendingLevel = name;
        }

        internal static void Register(GameObject go)
        {
            go.order = creationCounter++;
            objects.Add(go);
        }

        internal static List<GameObject> LiveObjects()
        {
            List<GameObject> live = new List<GameObject>();
            foreach (GameObject go in objects)
            {
                if (!go.destroyed)
                {
                    live.Add(go);
                }
            }
            return live;
        }

        internal static void Added(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null)
            {
                return;
            }
            if (deferAwake > 0)
            {
                pendingAwake.Add(b);
            }
            else
            {
                AwakeBehaviour(b);
            }
        }

        private static void AwakePending()
        {
            List<Behaviour> waiting = new List<Behaviour>(pendingAwake);
            pendingAwake.Clear();
            AwakeAll(waiting);
        }

        /// <summary>
        /// Awakes the scripts of the objects that are active now, even where an earlier Awake of
        /// the same batch deactivates them.
        /// </summary>
        private static void AwakeAll(List<Behaviour> scripts)
        {
            List<Behaviour> active = scripts.FindAll(delegate(Behaviour b) { return b.gameObject.active; });
            foreach (Behaviour b in active)
            {
                AwakeBehaviour(b, true);
            }
        }

        internal static void AwakeObject(GameObject go)
        {
            if (deferAwake > 0)
            {
                return;
            }
            foreach (Component c in new List<Component>(go.components))
            {
                Behaviour b = c as Behaviour;
                if (b != null)
                {
                    AwakeBehaviour(b);
                }
            }
        }

        private static void AwakeBehaviour(Behaviour b)
        {
            AwakeBehaviour(b, b.gameObject.active);
        }

        private static void AwakeBehaviour(Behaviour b, bool active)
        {
            if (b.awoken || b.destroyed || b.gameObject.isPrefab || b.gameObject.destroyed || !active)
            {
                return;
            }
            b.awoken = true;
            SendToComponent(b, "Awake", new object[0]);
        }

        private static List<Behaviour> Scripts()
        {
            List<Behaviour> scripts = new List<Behaviour>();
            foreach (GameObject go in objects)
            {
                if (go.destroyed || !go.active)
                {
                    continue;
                }
                foreach (Component c in go.components)
                {
                    Behaviour b = c as Behaviour;
                    if (b != null && !b.destroyed)
                    {
                        scripts.Add(b);
                    }
                }
            }
            return scripts;
        }

        private static void SendToEnabled(string message)
        {
            foreach (Behaviour b in Scripts())
            {
                if (b.isEnabled && b.awoken && !b.destroyed && b.gameObject.active && !b.gameObject.destroyed)
                {
                    SendToComponent(b, message, new object[0]);
                }
            }
        }

        /// <summary>
        /// Sends a message to every script of every active object (the network's callbacks).
        /// </summary>
        public static void Broadcast(string message, object[] args)
        {
            foreach (Behaviour b in Scripts())
            {
                SendToComponent(b, message, args);
            }
        }

        internal static bool SendToObject(GameObject go, string message, object[] args)
        {
            bool received = false;
            foreach (Component c in new List<Component>(go.components))
            {
                if (c is MonoBehaviour && !c.destroyed)
                {
                    received |= SendToComponent(c, message, args);
                }
            }
            return received;
        }

        /// <summary>
        /// Calls the named method of the component, public or not; an extra last parameter of type
        /// NetworkMessageInfo gets Network's current message info. A method that returns
        /// IEnumerator runs as a coroutine. Returns whether the component had the method.
        /// </summary>
        internal static bool SendToComponent(Component c, string message, object[] args)
        {
            MethodInfo method = FindMethod(c.GetType(), message, args.Length);
            if (method == null)
            {
                return false;
            }
            object[] callArgs = args;
            ParameterInfo[] parameters = method.GetParameters();
            if (parameters.Length == args.Length + 1)
            {
                callArgs = new object[args.Length + 1];
                Array.Copy(args, callArgs, args.Length);
                callArgs[args.Length] = Network.CurrentMessageInfo(c);
            }
            try
            {
                object result = method.Invoke(c, callArgs);
                IEnumerator routine = result as IEnumerator;
                if (routine != null && c is MonoBehaviour)
                {
                    StartCoroutine((MonoBehaviour)c, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                ReportError(e.InnerException ?? e);
            }
            catch (ArgumentException e)
            {
                ReportError(e);
            }
            return true;
        }

        private static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            string key = type.FullName + "." + name;
            MethodInfo[] candidates;
            if (!methodCache.TryGetValue(key, out candidates))
            {
                List<MethodInfo> found = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name)
                        {
                            found.Add(m);
                        }
                    }
                }
                candidates = found.ToArray();
                methodCache[key] = candidates;
            }
            foreach (MethodInfo m in candidates)
            {
                ParameterInfo[] p = m.GetParameters();
                if (p.Length == argCount)
                {
                    return m;
                }
            }
            foreach (MethodInfo m in candidates)
            {
                ParameterInfo[] p = m.GetParameters();
                if (p.Length == argCount + 1 && p[argCount].ParameterType == typeof(NetworkMessageInfo))
                {
                    return m;
                }
            }
            return null;
        }

        internal static void ReportError(Exception e)
        {
            string text = e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace;
            Errors.Add(text);
            Debug.LogError(text);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine();
            co.owner = owner;
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            while (!co.finished)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    ReportError(e);
                    co.finished = true;
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        co.finished = true;
                    }
                    continue;
                }
                object yielded = top.Current;
                IEnumerator nested = yielded as IEnumerator;
                if (nested != null)
                {
                    co.stack.Push(nested);
                    continue;
                }
                Coroutine other = yielded as Coroutine;
                if (other != null && other.finished)
                {
                    continue;
                }
                co.waitingOn = yielded;
                co.yieldFrame = Time.frameCount;
                WaitForSeconds wait = yielded as WaitForSeconds;
                if (wait != null)
                {
                    co.resumeAt = Time.time + wait.seconds;
                }
                return;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in new List<Coroutine>(coroutines))
            {
                if (co.finished)
                {
                    continue;
                }
                if (co.owner.destroyed || co.owner.gameObject.destroyed)
                {
                    co.finished = true;
                    continue;
                }
                bool ready;
                if (co.waitingOn is WaitForEndOfFrame)
                {
                    ready = endOfFrame;
                }
                else if (endOfFrame)
                {
                    ready = false;
                }
                else if (co.waitingOn is WaitForSeconds)
                {
                    ready = Time.frameCount > co.yieldFrame && Time.time >= co.resumeAt - 1e-5f;
                }
                else if (co.waitingOn is Coroutine)
                {
                    ready = ((Coroutine)co.waitingOn).finished;
                }
                else
                {
                    ready = Time.frameCount > co.yieldFrame;
                }
                if (ready)
                {
                    co.waitingOn = null;
                    Advance(co);
                }
            }
            coroutines.RemoveAll(delegate(Coroutine co) { return co.finished; });
        }

        // ---- creating and destroying ----

        internal static void Destroy(Object obj)
        {
            if (!Object.IsNull(obj) && !destroyQueue.Contains(obj))
            {
                destroyQueue.Add(obj);
            }
        }

        private static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                List<Object> queue = new List<Object>(destroyQueue);
                destroyQueue.Clear();
                foreach (Object obj in queue)
                {
                    GameObject go = obj as GameObject;
                    if (go != null)
                    {
                        DestroyTree(go);
                    }
                    else if (obj is Component)
                    {
                        Component c = (Component)obj;
                        c.destroyed = true;
                        c.gameObject.components.Remove(c);
                    }
                    else
                    {
                        obj.destroyed = true;
                    }
                }
            }
        }

        private static void DestroyTree(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }
            foreach (Transform child in go.transform)
            {
                DestroyTree(child.gameObject);
            }
            Network.Forget(go);
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
            }
            if (go.transform.parent != null && !go.transform.parent.destroyed)
            {
                go.transform.parent.children.Remove(go.transform);
            }
            objects.Remove(go);
        }

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject;
            if (source == null)
            {
                source = ((Component)original).gameObject;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Behaviour> awakeList = new List<Behaviour>();
            deferAwake++;
            GameObject clone;
            try
            {
                clone = CloneTree(source, null, map, awakeList);
                Func<object, object> remap = delegate(object o)
                {
                    object mapped;
                    return o != null && map.TryGetValue(o, out mapped) ? mapped : o;
                };
                foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                {
                    Component from = pair.Key as Component;
                    if (from != null)
                    {
                        CopyFields(from, (Component)pair.Value, remap);
                    }
                }
                clone.name = source.name + "(Clone)";
                clone.transform.position = position.HasValue ? position.Value : source.transform.position;
                clone.transform.rotation = rotation.HasValue ? rotation.Value : source.transform.rotation;
            }
            finally
            {
                deferAwake--;
            }
            AwakeAll(awakeList);
            object result;
            map.TryGetValue(original, out result);
            return (Object)result;
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map, List<Behaviour> awakeList)
        {
            GameObject clone = new GameObject(source.name);
            clone.active = source.active;
            map[source] = clone;
            map[source.transform] = clone.transform;
            if (parent != null)
            {
                clone.transform.parent = parent;
            }
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.owner = clone;
                clone.components.Add(copy);
                map[c] = copy;
                if (copy is Behaviour)
                {
                    awakeList.Add((Behaviour)copy);
                }
            }
            foreach (Transform child in source.transform)
            {
                CloneTree(child.gameObject, clone.transform, map, awakeList);
            }
            return clone;
        }

        /// <summary>
        /// Copies a component's state: the engine's own components whole, scripts as the engine
        /// saves them (public or [SerializeField] fields of savable types).
        /// </summary>
        private static void CopyFields(Component from, Component to, Func<object, object> remap)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Engine).Assembly;
                if (t == typeof(MonoBehaviour) || t == typeof(Transform))
                {
                    continue;
                }
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized)
                    {
                        continue;
                    }
                    if (!engineType && ((!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) || !Savable(f.FieldType)))
                    {
                        continue;
                    }
                    f.SetValue(to, CopyValue(f.GetValue(from), remap, engineType));
                }
            }
            from.CopyTo(to, remap);
        }

        private static bool Savable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsValueType && type.Assembly == typeof(Engine).Assembly)
            {
                return true;
            }
            if (type.IsArray)
            {
                return Savable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Savable(type.GetGenericArguments()[0]);
            }
            return false;
        }

        private static object CopyValue(object value, Func<object, object> remap, bool engineType)
        {
            if (value == null)
            {
                return null;
            }
            Material material = value as Material;
            if (material != null && engineType)
            {
                return new Material(material);
            }
            if (value is Object)
            {
                return remap(value);
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), remap, engineType), i);
                }
                return copy;
            }
            IList list = value as IList;
            if (list != null && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, remap, engineType));
                }
                return copy;
            }
            return value;
        }
    }

    /// <summary>
    /// Game time: a fixed step per frame times timeScale.
    /// </summary>
    public static class Time
    {
        private static float scale = 1f;
        private static float gameTime;
        private static float realTime;
        private static int frames;

        public static float deltaTime
        {
            // This is always the fixed step times timeScale: 1/60 s at scale 1, 1/120 s at scale
            // 0.5 and 0 when paused. Unity instead measures the real length of the last frame, so
            // its value varies from frame to frame.
            get { return Engine.Step * scale; }
        }

        public static float time
        {
            get { return gameTime; }
        }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value; }
        }

        public static float realtimeSinceStartup
        {
            // This grows by exactly one fixed step per frame, so it counts frames rather than
            // reading the wall clock as Unity does. Like Unity's, it ignores timeScale.
            get { return realTime; }
        }

        public static float timeSinceLevelLoad
        {
            get { return gameTime - Engine.levelLoadTime; }
        }

        public static int frameCount
        {
            get { return frames; }
        }

        internal static void Advance()
        {
            frames++;
            gameTime += deltaTime;
            realTime += Engine.Step;
        }

        internal static void Reset()
        {
            scale = 1f;
            gameTime = 0;
            realTime = 0;
            frames = 0;
        }
    }

    /// <summary>
    /// Platforms the scripts ask about.
    /// </summary>
    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        WindowsPlayer,
        OSXWebPlayer,
        OSXDashboardPlayer,
        WindowsWebPlayer,
        WindowsEditor,
        LinuxPlayer
    }

    /// <summary>
    /// The running program: levels and quitting.
    /// </summary>
    public static class Application
    {
        public static bool runInBackground;

        public static RuntimePlatform platform
        {
            // In this stub this is always LinuxPlayer, whatever machine the host runs on. Unity
            // reports the platform that is actually running.
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static int loadedLevel
        {
            get { return Engine.loadedLevel; }
        }

        public static string loadedLevelName
        {
            get { return Engine.loadedLevelName; }
        }

        /// <summary>
        /// The level loads at the end of this frame.
        /// </summary>
        public static void LoadLevel(string name)
        {
            Engine.RequestLevel(name);
        }

        public static bool CanStreamedLevelBeLoaded(string levelName)
        {
            return Engine.HasScene(levelName);
        }

        public static float GetStreamProgressForLevel(string levelName)
        {
            // In this stub this is always 1, as if every level were already fully downloaded.
            // Unity reports the real download progress of a streamed web-player level.
            return 1f;
        }

        public static void Quit()
        {
            Engine.RequestQuit();
        }
    }

    /// <summary>
    /// The log: one line a call.
    /// </summary>
    public static class Debug
    {
        public static bool isDebugBuild
        {
            get { return Engine.DebugBuild; }
        }

        public static void Log(object message)
        {
            Write(message);
        }

        public static void LogWarning(object message)
        {
            // The severity becomes a text prefix ("Warning: " here, "Error: " below) in the one
            // shared log. Unity leaves the message text unchanged and records the severity as the
            // entry's log type instead.
            Write("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Write("Error: " + message);
        }

        private static void Write(object message)
        {
            string line = message == null ? "Null" : message.ToString();
            Engine.Log.Add(line);
            if (Engine.Log.Count > 20000)
            {
                Engine.Log.RemoveRange(0, 10000);
            }
            if (Engine.LogWriter != null)
            {
                Engine.LogWriter.WriteLine(line);
            }
        }
    }
}
