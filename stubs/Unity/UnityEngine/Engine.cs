// Stand-in for the Unity engine: the frame loop (host API), Time, Input, scenes and Resources.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        public static float step = 1f / 30f;
        internal static bool inFrame;
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static int FrameMark => inFrame ? Time.frameCount : Time.frameCount - 1;

        // One frame: async scene loads, Start, Update, Invoke, coroutines, end-of-frame coroutines, Destroy, tweens, then Time.
        public static void Step()
        {
            // Unlike Unity, no FixedUpdate, LateUpdate or OnGUI is sent; Update is the only
            // per-frame message.
            inFrame = true;
            try
            {
                Input.BeginFrame();
                SceneManager.RunPending();
                Behaviour.all.RemoveAll(b => b.destroyed);
                foreach (var b in Behaviour.all.ToArray()) StartIfNeeded(b);
                foreach (var b in Behaviour.all.ToArray())
                {
                    StartIfNeeded(b);
                    if (b.on && !b.destroyed) b.Send("Update");
                }
                Invocation.RunDue();
                Coroutine.RunPhase(false);
                Coroutine.RunPhase(true);
                while (pendingDestroy.Count > 0)
                {
                    var list = pendingDestroy.ToArray();
                    pendingDestroy.Clear();
                    foreach (var o in list) Object.DestroyNow(o);
                }
                Graphic.RunTweens();
                Input.EndFrame();
            }
            finally { inFrame = false; }
            // deltaTime is the fixed step times timeScale, not the measured frame time that Unity
            // reports.
            Time.deltaTime = step * Time.timeScale;
            Time.now += Time.deltaTime;
            Time.unscaledDeltaTime = step;
            Time.frameCount++;
        }

        static void StartIfNeeded(Behaviour b)
        {
            if (b.on && !b.started && !b.destroyed) { b.started = true; b.Send("Start"); }
        }

        // Blocks (real time) until every WWW in flight has finished or the timeout passes; true if none is left.
        public static bool WaitForNetwork(int timeoutMs)
        {
            var tasks = WWW.Pending();
            if (tasks.Length > 0) try { Task.WaitAll(tasks, timeoutMs); } catch (AggregateException) { }
            return WWW.Pending().Length == 0;
        }
    }

    public static class Time
    {
        internal static double now;
        public static float time => (float)now;
        public static float deltaTime { get; internal set; } = 1f / 30f;
        public static float unscaledDeltaTime { get; internal set; } = 1f / 30f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode { None = 0, Escape = 27, Space = 32 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static Touch[] m_Touches = new Touch[0];

        /// <summary>
        /// Unity's Input.touches has no setter; here the host assigns it, and null becomes an empty
        /// array.
        /// </summary>
        public static Touch[] touches { get => m_Touches; set => m_Touches = value ?? new Touch[0]; }
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        // Host API: the key reads as pressed during the next Step only.
        public static void PressKey(KeyCode key) => pressed.Add(key);
        internal static void BeginFrame() { down.UnionWith(pressed); pressed.Clear(); }
        internal static void EndFrame() => down.Clear();
    }

    public static class Resources
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<(Type, string), Object> placeholders = new Dictionary<(Type, string), Object>();

        // Host API: marks the hierarchy as an asset (no messages, never found, never destroyed by scene loads).
        public static void Register(string path, GameObject prefab)
        {
            prefab.asset = true;
            GameObject.Propagate(prefab);
            prefabs[path] = prefab;
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            var t = systemTypeInstance;
            if (prefabs.TryGetValue(path, out var p))
            {
                if (t.IsAssignableFrom(typeof(GameObject))) return p;
                if (typeof(Component).IsAssignableFrom(t)) return p.GetComponent(t);
            }
            // Unity gives null for any path it cannot find; here only these types do, and the rest
            // get a placeholder.
            if (!typeof(Object).IsAssignableFrom(t) || typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject)
                || t == typeof(Object) || t.IsAbstract) return null;
            // Missing art or sound: a blank placeholder named by its path, one per path.
            if (!placeholders.TryGetValue((t, path), out var o) || o.destroyed)
            {
                o = (Object)Activator.CreateInstance(t, true);
                o.name = path;
                placeholders[(t, path)] = o;
            }
            return o;
        }

        // Includes inactive scene objects; never prefabs nor destroyed objects.
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.Find(type, true);
        /// <summary>
        /// Unity's version also returns loaded assets such as prefabs.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => (T[])Object.Find(typeof(T), true);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<(string, AsyncOperation)> pending = new List<(string, AsyncOperation)>();

        public static string activeSceneName { get; private set; }

        // Host API: the builder creates the scene's objects.
        public static void Register(string name, Action build) => scenes[name] = build;

        // Destroys every root that is not DontDestroyOnLoad (OnDestroy runs), sets activeSceneName, then builds.
        public static void LoadScene(string sceneName)
        {
            // Unity finishes a LoadScene on the next frame; here the old roots go and the builder
            // runs before this call returns.
            if (!scenes.TryGetValue(sceneName, out var build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered.");
                return;
            }
            foreach (var go in GameObject.all.ToArray())
                if (!go.destroyed && go.transform._parent is null && !go.keep && !go.asset) Object.DestroyNow(go);
            activeSceneName = sceneName;
            build?.Invoke();
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            pending.Add((sceneName, op));
            return op;
        }

        internal static void RunPending()
        {
            var list = pending.ToArray();
            pending.Clear();
            foreach (var (name, op) in list)
            {
                LoadScene(name);
                // Unity's progress rises over several frames and halts at 0.9 until activation;
                // here it jumps straight to 1.
                op.progress = 1f;
                op.isDone = true;
            }
        }
    }
}
