// Stand-in for the Unity engine: behaviours, their messages, coroutines, yield instructions and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal static readonly List<Behaviour> all = new List<Behaviour>();
        internal bool m_Enabled = true;
        [NonSerialized] internal bool awoken, on, started;

        public bool enabled { get => m_Enabled; set { if (m_Enabled == value) return; m_Enabled = value; Sync(); } }
        public bool isActiveAndEnabled => on;

        // Awake on first live activation, then OnEnable/OnDisable as active-and-enabled changes.
        internal void Sync()
        {
            if (destroyed || gameObject is null) return;
            bool live = gameObject.Live;
            if (live && !awoken)
            {
                awoken = true;
                Send("Awake");
                live = !destroyed && gameObject.Live;
            }
            bool want = live && m_Enabled;
            if (want && !on) { on = true; Send("OnEnable"); }
            else if (!want && on) { on = false; Send("OnDisable"); }
            if (!live && this is MonoBehaviour mb) mb.StopAllCoroutines();
        }

        /// <summary>
        /// Only parameterless methods are found, so a message Unity sends with an argument, such as
        /// OnApplicationPause(bool), never reaches a handler declared with that parameter.
        /// </summary>
        internal void Send(string message)
        {
            var m = Messages.Find(GetType(), message);
            if (m is null) return;
            try
            {
                var r = m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (r is IEnumerator e && this is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (Exception ex) { Debug.LogException(ex); }
        }

        internal override void DestroyComponent()
        {
            if (on) { on = false; Send("OnDisable"); }
            if (awoken) Send("OnDestroy");
            if (this is MonoBehaviour mb) mb.StopAllCoroutines();
            base.DestroyComponent();
        }
    }

    /// <summary>
    /// Unity's StartCoroutine by method name, StopCoroutine taking an IEnumerator or a name, and
    /// IsInvoking are absent here.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly List<Coroutine> routines = new List<Coroutine>();

        // Runs synchronously up to the first yield, like Unity.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine is null) throw new ArgumentNullException(nameof(routine));
            if (destroyed || !gameObject.Live)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            routines.Add(co);
            Coroutine.all.Add(co);
            co.Run();
            return co;
        }
        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopAllCoroutines() { foreach (var c in routines.ToArray()) c.Stop(); }

        public void Invoke(string methodName, float time) => Invocation.Add(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0.00001f) throw new ArgumentException("Invoke repeat rate has to be larger than 0.00001F");
            Invocation.Add(this, methodName, time, repeatRate);
        }
        public void CancelInvoke() => Invocation.Cancel(this, null);
        public void CancelInvoke(string methodName) => Invocation.Cancel(this, methodName);
    }

    static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // A parameterless instance method of any access, declared in the type or a base class above MonoBehaviour.
        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m is null && t is not null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
                m = t.GetMethod(name, Flags, null, Type.EmptyTypes, null);
            return cache[(type, name)] = m;
        }
    }

    sealed class Invocation
    {
        internal static readonly List<Invocation> all = new List<Invocation>();
        internal MonoBehaviour owner;
        internal string name;
        MethodInfo method;
        double due;
        float repeat;
        bool cancelled;

        internal static void Add(MonoBehaviour owner, string name, float delay, float repeat)
        {
            var m = Messages.Find(owner.GetType(), name);
            if (m is null) { Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called."); return; }
            all.Add(new Invocation { owner = owner, name = name, method = m, due = Time.now + delay, repeat = repeat });
        }

        internal static void Cancel(MonoBehaviour owner, string name)
        {
            foreach (var i in all.ToArray())
                if (ReferenceEquals(i.owner, owner) && (name is null || i.name == name)) { i.cancelled = true; all.Remove(i); }
        }

        // Due invokes in scaled time; those of destroyed behaviours are dropped.
        internal static void RunDue()
        {
            foreach (var i in all.ToArray())
            {
                if (i.cancelled) continue;
                if (i.owner.destroyed) { i.cancelled = true; all.Remove(i); continue; }
                if (Time.now + 1e-4 < i.due) continue;
                if (i.repeat > 0) i.due += i.repeat; else { i.cancelled = true; all.Remove(i); }
                try { i.method.Invoke(i.owner, BindingFlags.DoNotWrapExceptions, null, null, null); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// Unity's AsyncOperation also has a completed event and allowSceneActivation; neither exists
    /// here.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> all = new List<Coroutine>();
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        double wakeAt;
        int lastFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal void Stop()
        {
            done = true;
            owner.routines.Remove(this);
        }

        bool Ready => wait switch
        {
            WaitForSeconds _ => Time.now + 1e-4 >= wakeAt,
            WWW w => w.isDone,
            AsyncOperation a => a.isDone,
            Coroutine c => c.done,
            _ => true,
        };

        // Steps the innermost enumerator until something is yielded; a yielded IEnumerator runs as a sub-coroutine.
        internal void Run()
        {
            while (!done)
            {
                lastFrame = Engine.FrameMark;
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Stop(); return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator sub) { stack.Push(sub); continue; }
                wait = y;
                if (y is WaitForSeconds s) wakeAt = Time.now + s.seconds;
                return;
            }
        }

        internal static void RunPhase(bool endOfFrame)
        {
            foreach (var c in all.ToArray())
            {
                if (c.done || (c.wait is WaitForEndOfFrame) != endOfFrame) continue;
                if (endOfFrame || (Time.frameCount > c.lastFrame && c.Ready)) c.Run();
            }
            all.RemoveAll(c => c.done);
        }
    }
}
