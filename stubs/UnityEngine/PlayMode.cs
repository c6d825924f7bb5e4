// Stand-in for the Unity engine: the frame loop and its host side, scenes, time, input and the
// small static services (Screen, Cursor, Application, Debug, Gizmos, PlayerPrefs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the engine: register the scenes in build order, enter play mode at a build
    /// index and run frames.
    /// </summary>
    public static class PlayMode
    {
        internal static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        internal static Scene activeScene;
        internal static int pendingScene = -1;

        public static bool isPlaying { get; private set; }
        public static bool quitRequested { get; internal set; }

        /// <summary>Adds a scene at the end of the build order; a name already there is rebuilt by the new method.</summary>
        public static void Register(string name, Action build)
        {
            int i = scenes.FindIndex(s => s.name == name);
            if (i >= 0)
                scenes[i] = (name, build);
            else
                scenes.Add((name, build));
        }

        /// <summary>Starts a fresh game at the scene with this build index, as entering play mode does.</summary>
        public static void Enter(int buildIndex)
        {
            World.Clear();
            ResetGameStatics();
            Time.Reset();
            Input.Set(new KeyCode[0], new Dictionary<string, float>());
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Screen.width = 1920;
            Screen.height = 1080;
            SceneManager.Reset();
            PlayerPrefs.Reload();
            pendingScene = -1;
            quitRequested = false;
            isPlaying = true;
            World.Load(buildIndex);
        }

        /// <summary>Runs frames of 1/60 s each.</summary>
        public static void Frame(int count = 1)
        {
            for (int i = 0; i < count && !quitRequested; i++)
                World.Frame(1f / 60f);
        }

        /// <summary>Builds an object outside every scene: its scripts run only in copies made by Instantiate.</summary>
        public static GameObject Prefab(Func<GameObject> build) => World.Prefab(build);

        // The game's own static fields start again from their initial values: each is cleared and
        // its type's initializer runs again. A game assembly not loaded yet has not changed them.
        static void ResetGameStatics()
        {
            var flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Type t in AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine"))
                .Where(a => a.GetTypes().Any(t => t.IsSubclassOf(typeof(MonoBehaviour))))
                .SelectMany(a => a.GetTypes())
                .Where(t => !t.Name.StartsWith("<") && !t.ContainsGenericParameters))
            {
                FieldInfo[] fields = t.GetFields(flags).Where(f => !f.IsLiteral && !f.IsInitOnly).ToArray();
                if (fields.Length == 0)
                    continue;
                foreach (FieldInfo f in fields)
                    f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                if (t.TypeInitializer != null)
                {
                    // Reflection's Invoke does not run a type initializer a second time; a small
                    // method that calls it does.
                    var call = new DynamicMethod("RunTypeInitializer", null, null, t.Module, true);
                    ILGenerator il = call.GetILGenerator();
                    il.Emit(OpCodes.Call, t.TypeInitializer);
                    il.Emit(OpCodes.Ret);
                    call.Invoke(null, null);
                }
            }
        }
    }

    internal static class World
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        internal static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        static int deferred;
        static bool inFixedStep;
        static int fixedSteps;
        static float accumulator;

        internal static void Clear()
        {
            foreach (GameObject g in objects)
                g.destroyed = true;
            objects.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            invokes.Clear();
            coroutines.Clear();
            pendingAwake.Clear();
            deferred = 0;
            fixedSteps = 0;
            accumulator = 0f;
            Physics.Reset();
        }

        internal static void Register(GameObject go)
        {
            go.live = true;
            objects.Add(go);
        }

        internal static void Added(MonoBehaviour mb)
        {
            if (!mb.gameObject.live)
                return;
            behaviours.Add(mb);
            if (deferred > 0)
                pendingAwake.Add(mb);
            else
                Wake(mb);
        }

        // Awake and OnEnable, once the object is live and active.
        static void Wake(MonoBehaviour mb)
        {
            // Once awoken, a behaviour is never woken again, so an object set active again gets no
            // second OnEnable here, unlike Unity.
            if (mb.awoken || mb.destroyed || !mb.gameObject.live || !mb.gameObject.activeInHierarchy)
                return;
            mb.awoken = true;
            mb.Send("Awake");
            if (mb.enabled)
                mb.Send("OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            if (deferred == 0)
                foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>())
                    Wake(mb);
        }

        static void Flush()
        {
            if (deferred > 0)
                return;
            List<MonoBehaviour> list = pendingAwake.ToList();
            pendingAwake.Clear();
            foreach (MonoBehaviour mb in list)
                Wake(mb);
        }

        internal static GameObject Prefab(Func<GameObject> build)
        {
            deferred++;
            GameObject root = build();
            foreach (Transform t in root.transform.Subtree())
            {
                t.gameObject.live = false;
                objects.Remove(t.gameObject);
                behaviours.RemoveAll(b => b.gameObject == t.gameObject);
            }
            deferred--;
            Flush();
            return root;
        }

        internal static GameObject Clone(GameObject original, Vector3? position = null, Quaternion? rotation = null)
        {
            var map = new Dictionary<Object, Object>();
            deferred++;
            GameObject clone = CloneTree(original, map);
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component c)
                    CopyFields(c, (Component)pair.Value, map);
            clone.name = original.name + "(Clone)";
            if (position != null)
            {
                clone.transform.position = position.Value;
                clone.transform.rotation = rotation.Value;
            }
            deferred--;
            Flush();
            return clone;
        }

        static GameObject CloneTree(GameObject g, Dictionary<Object, Object> map)
        {
            var c = new GameObject(g.name, g.transform.GetType()) { tag = g.tag, layer = g.layer };
            c.SetActive(g.activeSelf);
            map[g] = c;
            map[g.transform] = c.transform;
            foreach (Component comp in g.components.Where(x => x != g.transform))
                map[comp] = c.AddComponent(comp.GetType());
            foreach (Transform child in g.transform.children)
                CloneTree(child.gameObject, map).transform.parent = c.transform;
            return c;
        }

        // Scripts copy their serialized fields (public or [SerializeField]); the engine's own
        // components copy every field but their runtime state. References into the original point
        // at the clone's parts.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool script = from is MonoBehaviour && from.GetType().Assembly != typeof(World).Assembly;
            for (Type t = from.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.GetCustomAttribute<NonSerializedAttribute>() != null || f.IsInitOnly || (script && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null))
                        continue;
                    f.SetValue(to, MapValue(f.GetValue(from), map));
                }
        }

        static object MapValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o:
                    return map.TryGetValue(o, out Object m) ? m : o;
                case Events.UnityEventBase e:
                    // A UnityEvent becomes a fresh empty one, so every listener on the original is
                    // lost, unlike Unity's Instantiate, which copies persistent listeners.
                    return Activator.CreateInstance(e.GetType());
                case Array a:
                    var copy = (Array)a.Clone();
                    for (int i = 0; i < a.Length; i++)
                        copy.SetValue(MapValue(a.GetValue(i), map), i);
                    return copy;
                case System.Collections.IList list when v.GetType().IsGenericType:
                    var l = (System.Collections.IList)Activator.CreateInstance(v.GetType());
                    foreach (object item in list)
                        l.Add(MapValue(item, map));
                    return l;
                default:
                    // Any other object, such as a [Serializable] class instance or a Dictionary,
                    // is shared by reference with the original, where Unity deep-copies the former
                    // and leaves the latter at the clone's own initial value.
                    return v;
            }
        }

        internal static void Frame(float dt)
        {
            Input.NextFrame();
            Time.frameCount++;
            float delta = dt * Time.timeScale;
            Time.deltaTime = delta;
            Time.time += delta;
            RunStarts();

            accumulator += delta;
            while (accumulator >= Time.fixedDeltaTime - 1e-5f)
            {
                accumulator -= Time.fixedDeltaTime;
                inFixedStep = true;
                // Inside FixedUpdate, Time.time still reads the frame's time, whereas Unity gives
                // Time.fixedTime there.
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                fixedSteps++;
                Resume(true);
                Time.deltaTime = delta;
                inFixedStep = false;
            }

            RunStarts();
            Broadcast("Update");
            Resume(false);
            foreach (var inv in invokes.Where(i => Time.time >= i.time).ToList())
            {
                invokes.Remove(inv);
                if (!inv.owner.destroyed)
                    inv.owner.Send(inv.method);
            }
            Broadcast("LateUpdate");

            DestroyDue();
            while (PlayMode.pendingScene >= 0)
            {
                int index = PlayMode.pendingScene;
                PlayMode.pendingScene = -1;
                Load(index);
                DestroyDue();
            }
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.Where(b => b.awoken && !b.started && b.isActiveAndEnabled).ToList())
            {
                mb.started = true;
                mb.Send("Start");
            }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (mb.started && mb.isActiveAndEnabled)
                    mb.Send(message);
        }

        // Runs a coroutine to its next yield and notes when it goes on.
        internal static void Step(Coroutine co)
        {
            bool more;
            try
            {
                more = co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError($"{e.GetType().Name} in a coroutine of {co.owner.GetType().Name}: {e.Message}");
                more = false;
            }
            coroutines.Remove(co);
            if (!more)
                return;
            object y = co.routine.Current;
            co.resumeFrame = Time.frameCount + (inFixedStep ? 0 : 1);
            // Only WaitForSeconds and WaitForFixedUpdate are read; any other value, including a
            // nested Coroutine or IEnumerator, waits one frame, where Unity waits for a nested
            // coroutine to finish.
            co.resumeTime = y is WaitForSeconds w ? Time.time + w.seconds : 0f;
            co.resumeFixedStep = y is WaitForFixedUpdate ? fixedSteps + 1 : -1;
            coroutines.Add(co);
        }

        static void Resume(bool afterFixedStep)
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.owner.destroyed)
                {
                    coroutines.Remove(co);
                    continue;
                }
                bool ready = co.resumeFixedStep >= 0
                    ? afterFixedStep && fixedSteps >= co.resumeFixedStep
                    : !afterFixedStep && Time.frameCount >= co.resumeFrame && Time.time >= co.resumeTime;
                // A disabled script or inactive object only pauses its coroutines here; in Unity,
                // disabling the script lets them run on and deactivating the object stops them.
                if (ready && co.owner.isActiveAndEnabled)
                    Step(co);
            }
        }

        static void DestroyDue()
        {
            foreach (var d in destroyQueue.Where(d => d.time <= Time.time).ToList())
            {
                destroyQueue.Remove(d);
                DestroyNow(d.obj);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                go.transform.parent?.children.Remove(go.transform);
                foreach (Transform t in go.transform.Subtree().ToList())
                {
                    foreach (Component c in t.gameObject.components.ToList())
                        DestroyNow(c);
                    t.gameObject.destroyed = true;
                    objects.Remove(t.gameObject);
                }
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb && mb.awoken)
                    mb.Send("OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                behaviours.Remove(c as MonoBehaviour);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        internal static void Load(int index)
        {
            foreach (GameObject g in objects.Where(g => g.transform.parent == null && !g.persistent).ToList())
                DestroyNow(g);
            PlayMode.activeScene = new Scene(PlayMode.scenes[index].name, index);
            deferred++;
            PlayMode.scenes[index].build();
            deferred--;
            Flush();
            SceneManager.Loaded(PlayMode.activeScene);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>(), next = new HashSet<KeyCode>();
        static Dictionary<string, float> axes = new Dictionary<string, float>(), nextAxes = new Dictionary<string, float>();

        /// <summary>Host side: the keys and mouse buttons held, and the mouse axes, for the frames that follow.</summary>
        public static void Set(IEnumerable<KeyCode> keys, IDictionary<string, float> mouseAxes)
        {
            next = new HashSet<KeyCode>(keys);
            nextAxes = new Dictionary<string, float>(mouseAxes);
        }

        internal static void NextFrame()
        {
            previous = held;
            held = new HashSet<KeyCode>(next);
            axes = nextAxes;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && previous.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static float GetAxisRaw(string axisName)
        {
            if (axisName == "Horizontal")
                return Pair(KeyCode.D, KeyCode.RightArrow) - Pair(KeyCode.A, KeyCode.LeftArrow);
            if (axisName == "Vertical")
                return Pair(KeyCode.W, KeyCode.UpArrow) - Pair(KeyCode.S, KeyCode.DownArrow);
            // An axis not known here reads 0, where Unity throws an ArgumentException for an axis
            // that is not set up.
            return axes.TryGetValue(axisName, out float v) ? v : 0f;
        }

        /// <summary>
        /// No smoothing is applied, unlike Unity's GetAxis.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        static float Pair(KeyCode a, KeyCode b) => held.Contains(a) || held.Contains(b) ? 1f : 0f;
    }

    public static class Screen
    {
        /// <summary>
        /// Plain settable fields with fixed defaults, where Unity's are read-only properties
        /// reporting the window size.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Application
    {
        public static bool isPlaying => PlayMode.isPlaying;

        public static void Quit() => PlayMode.quitRequested = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("warning: " + message);
        public static void LogError(object message) => Console.WriteLine("error: " + message);
        /// <summary>
        /// Draws nothing in this stub.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public static class Gizmos
    {
        public static Color color;

        /// <summary>
        /// Gizmos draw nothing in this stub.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    /// <summary>
    /// Saved integers, kept as key=value lines in a text file in the user's local application data.
    /// </summary>
    public static class PlayerPrefs
    {
        static string file = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PuzzlePlatformer", "PlayerPrefs.txt");
        static Dictionary<string, int> values;

        /// <summary>Host side: the file the values are kept in.</summary>
        public static string Path
        {
            get => file;
            set { file = value; values = null; }
        }

        static Dictionary<string, int> Values => values ??= File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split('=')).Where(p => p.Length == 2).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();

        internal static void Reload() => values = null;

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out int v) ? v : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            // Writes the file at once, where Unity keeps changes in memory until Save is called or
            // the application quits.
            Save();
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
                Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            File.WriteAllLines(file, Values.Select(p => p.Key + "=" + p.Value));
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }

        public string name { get; }
        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings => PlayMode.scenes.Count;

        public static Scene GetActiveScene() => PlayMode.activeScene;

        // The load happens at the end of the frame.
        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= PlayMode.scenes.Count)
                Debug.LogError($"Scene with build index {sceneBuildIndex} is not in the build.");
            else
                PlayMode.pendingScene = sceneBuildIndex;
        }

        public static void LoadScene(string sceneName)
        {
            int index = PlayMode.scenes.FindIndex(s => s.name == sceneName);
            if (index < 0)
                Debug.LogError($"Scene '{sceneName}' is not in the build.");
            else
                LoadScene(index);
        }

        internal static void Reset() => sceneLoaded = null;

        internal static void Loaded(Scene scene)
        {
            if (sceneLoaded == null)
                return;
            foreach (Events.UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
            {
                try
                {
                    handler(scene, LoadSceneMode.Single);
                }
                catch (Exception e)
                {
                    Debug.LogError($"{e.GetType().Name} in sceneLoaded: {e.Message}");
                }
            }
        }
    }
}
