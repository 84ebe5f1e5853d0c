// Stand-in for the Unity engine: objects, game objects, components, transforms and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        [NonSerialized] internal bool destroyed, destroyQueued;
        [NonSerialized] int id = ++nextId;
        [NonSerialized] string m_Name = "";

        public virtual string name { get => m_Name; set => m_Name = value; }
        public int GetInstanceID() => id;
        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (original is GameObject go) return Cloner.Clone(go, map);
            if (original is Component c) { Cloner.Clone(c.gameObject, map); return (Object)map[c]; }
            var copy = (Object)original.MemberwiseClone();
            copy.id = ++nextId; copy.destroyQueued = false; copy.name = original.name + "(Clone)";
            return copy;
        }

        // Engine-internal (PoolingSystem): the clone's root is inactive, so nothing in it wakes until it is activated.
        internal static GameObject InstantiateInactive(GameObject original) =>
            Cloner.Clone(original, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), false);

        // Deferred: processed by Engine.Step after the coroutines of the current (or next) frame.
        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || obj.destroyQueued) return;
            var g = obj as GameObject ?? (obj as Component)?.gameObject;
            // Destroying a prefab, or anything under one, is silently ignored here; Unity refuses
            // it with an error saying assets may not be destroyed.
            if (g is not null && g.IsAsset) return;
            obj.destroyQueued = true;
            Engine.pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            // A Transform component is skipped without a message; Unity refuses to destroy a
            // Transform and logs an error, expecting its GameObject to be destroyed instead.
            if (obj is GameObject g) g.DestroyHierarchy();
            else if (obj is Component c) { if (!(c is Transform)) c.DestroyComponent(); }
            else obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.gameObject;
            if (g is not null) g.keep = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            var all = Find(type, false);
            return all.Length > 0 ? all[0] : null;
        }
        public static Object[] FindObjectsOfType(Type type) => Find(type, false);

        // Scene objects only (never prefabs nor destroyed ones); the array's runtime type is type[].
        internal static Object[] Find(Type type, bool includeInactive)
        {
            var list = new List<Object>();
            foreach (var go in GameObject.all)
            {
                if (go.destroyed || go.IsAsset || !(includeInactive || go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) list.Add(go);
                foreach (var c in go.comps) if (!c.destroyed && type.IsInstanceOfType(c)) list.Add(c);
            }
            var arr = (Object[])Array.CreateInstance(type, list.Count);
            for (int i = 0; i < arr.Length; i++) arr[i] = list[i];
            return arr;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        [ThreadStatic] internal static GameObject adding;
        internal readonly List<Component> comps = new List<Component>();
        internal bool self = true, asset, dying, keep;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            all.Add(this);
            transform = (Transform)Create(typeof(Transform));
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public bool activeSelf => self;
        public bool activeInHierarchy => !dying && self && (transform._parent is null || transform._parent.gameObject.activeInHierarchy);
        internal bool IsAsset { get { var t = transform; while (t._parent is not null) t = t._parent; return t.gameObject.asset; } }
        internal bool Live => activeInHierarchy && !IsAsset;

        public void SetActive(bool value)
        {
            if (self == value) return;
            self = value;
            Propagate(this);
        }

        // Brings every behaviour of the hierarchy in line with its active state (Awake/OnEnable/OnDisable).
        internal static void Propagate(GameObject go)
        {
            foreach (var c in go.comps.ToArray()) if (c is Behaviour b) b.Sync();
            foreach (var ch in go.transform.children.ToArray()) Propagate(ch.gameObject);
        }

        internal Component Create(Type t)
        {
            var prev = adding;
            adding = this;
            try
            {
                var c = (Component)Activator.CreateInstance(t, true);
                comps.Add(c);
                if (c is Behaviour b) Behaviour.all.Add(b);
                return c;
            }
            finally { adding = prev; }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType is null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
                throw new ArgumentException("AddComponent: not a component type: " + componentType);
            if (typeof(Transform).IsAssignableFrom(componentType)) return ReplaceTransform(componentType);
            // RequireComponent attributes are not acted on here; Unity also adds the components a
            // type requires.
            var c = Create(componentType);
            if (c is Behaviour b) b.Sync();
            return c;
        }

        // A RectTransform replaces the plain Transform, as in Unity.
        Transform ReplaceTransform(Type t)
        {
            var old = transform;
            if (t.IsInstanceOfType(old)) return old;
            var nt = (Transform)Create(t);
            comps.Remove(nt);
            comps[comps.IndexOf(old)] = nt;
            nt.CopyFrom(old);
            if (old._parent is not null) old._parent.children[old._parent.children.IndexOf(old)] = nt;
            foreach (var ch in nt.children) ch._parent = nt;
            old.destroyed = true;
            return transform = nt;
        }

        public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in comps) if (type.IsInstanceOfType(c)) return c; return null; }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Collect(l, includeInactive, true);
            return l.Count > 0 ? l[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Collect(l, includeInactive, false);
            return l.ToArray();
        }
        internal void Collect<T>(List<T> into, bool includeInactive, bool first)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in comps) if (c is T t) { into.Add(t); if (first) return; }
            foreach (var ch in transform.children) { ch.gameObject.Collect(into, includeInactive, first); if (first && into.Count > 0) return; }
        }
        internal T InParent<T>()
        {
            for (var t = transform; t is not null; t = t._parent)
                if (t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        internal void DestroyHierarchy()
        {
            dying = true;
            Propagate(this);
            Walk(this, g => { foreach (var c in g.comps.ToArray()) if (c is Behaviour b && b.awoken && !b.destroyed) b.Send("OnDestroy"); });
            Walk(this, g => { g.destroyed = true; foreach (var c in g.comps) c.destroyed = true; all.Remove(g); });
            transform._parent?.children.Remove(transform);
        }
        static void Walk(GameObject g, Action<GameObject> f)
        {
            f(g);
            foreach (var ch in g.transform.children.ToArray()) Walk(ch.gameObject, f);
        }
    }

    public class Component : Object
    {
        [NonSerialized] readonly GameObject m_GameObject;
        public Component() { m_GameObject = GameObject.adding; }

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;
        public override string name { get => m_GameObject?.name; set => m_GameObject.name = value; }
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.InParent<T>();
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        internal virtual void DestroyComponent()
        {
            destroyed = true;
            m_GameObject.comps.Remove(this);
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal List<Transform> children = new List<Transform>();

        /// <summary>
        /// position and localPosition are separate stored values: setting one never changes the
        /// other, and parenting does not affect them, unlike Unity, which keeps them in sync
        /// through the hierarchy.
        /// </summary>
        public Vector3 position { get; set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform parent) => SetParent(parent, true);
        /// <summary>
        /// worldPositionStays is ignored, and neither position changes when the parent changes;
        /// Unity recomputes the local values when it is true.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent is not null && parent.destroyed) parent = null;
            for (var t = parent; t is not null; t = t._parent) if (ReferenceEquals(t, this)) return;
            _parent?.children.Remove(this);
            _parent = parent;
            parent?.children.Add(this);
            GameObject.Propagate(gameObject);
        }

        // Each path segment matches a direct child first (as Unity), then any deeper descendant.
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/')) { t = t.FindBelow(part); if (t is null) return null; }
            return t;
        }
        Transform FindBelow(string n)
        {
            foreach (var c in children) if (c.name == n) return c;
            foreach (var c in children) { var r = c.FindBelow(n); if (r is not null) return r; }
            return null;
        }

        public void SetSiblingIndex(int index)
        {
            // A root object is left where it is here; Unity reorders root objects within the
            // scene.
            if (_parent is null) return;
            var l = _parent.children;
            l.Remove(this);
            l.Insert(Math.Clamp(index, 0, l.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        internal void CopyFrom(Transform o)
        {
            _parent = o._parent; children = o.children;
            position = o.position; localPosition = o.localPosition; localScale = o.localScale;
        }
    }

    public class RectTransform : Transform { }

    static class Cloner
    {
        static readonly HashSet<Type> engineBases = new HashSet<Type>
            { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform) };
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static GameObject Clone(GameObject src, Dictionary<object, object> map, bool? active = null)
        {
            var root = Build(src, null, map);
            foreach (var pair in map)
                if (pair.Key is Component a && !(a is Transform)) CopyFields(a, (Component)pair.Value, map);
            root.name = src.name + "(Clone)";
            root.self = active ?? src.self;
            GameObject.Propagate(root);
            return root;
        }

        static GameObject Build(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            go.self = parent is not null && src.self;
            if (src.transform.GetType() != typeof(Transform)) go.AddComponent(src.transform.GetType());
            var t = go.transform;
            map[src] = go;
            map[src.transform] = t;
            t.position = src.transform.position; t.localPosition = src.transform.localPosition; t.localScale = src.transform.localScale;
            if (parent is not null) { t._parent = parent; parent.children.Add(t); }
            foreach (var c in src.comps)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = go.Create(c.GetType());
                map[c] = cc;
                if (c is Behaviour b) ((Behaviour)cc).m_Enabled = b.m_Enabled;
            }
            foreach (var ch in src.transform.children) Build(ch.gameObject, t, map);
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            // Every instance field not marked NonSerialized is copied, including private fields
            // without SerializeField; Unity's Instantiate copies only serialized fields and leaves
            // the others at their initial values.
            for (var t = src.GetType(); t is not null && !engineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false)) f.SetValue(dst, Remap(f.GetValue(src), map));
        }

        // References into the cloned hierarchy point at the clones; arrays and lists are copied; UnityEvents get their own copy.
        static object Remap(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case UnityEventBase e: return e.CloneEvent(map);
                case Array a when a.Rank == 1:
                    var ca = (Array)a.Clone();
                    if (!a.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < ca.Length; i++) ca.SetValue(Remap(ca.GetValue(i), map), i);
                    return ca;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var n = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) n.Add(Remap(x, map));
                    return n;
                // Any other reference value is shared with the original; Unity gives the clone its
                // own copy of serializable class instances.
                default: return v;
            }
        }
    }
}
