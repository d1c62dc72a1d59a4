// Stand-in for the Unity engine's core: Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, RectTransform, the life cycle (Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
// OnDestroy, found by name up the class hierarchy), Instantiate (hierarchy clone with reference
// remapping), Destroy at end of frame, coroutines and Time, and EngineHost, the host-facing
// frame loop (LoadScene, BuildPrefab, Step, Run).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value;
        }

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : (other == null && IsNull(this));
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            return (T)EngineHost.Clone(original, parent);
        }

        public static void Destroy(GameObject obj)
        {
            if (IsNull(obj)) return;
            EngineHost.pendingDestroys.Add(obj);
        }

        // An asset made at run time (a material copy) is gone at once.
        public static void Destroy(Object obj)
        {
            // Unlike Unity, which removes a destroyed component after the frame and calls its
            // OnDisable and OnDestroy, this stub only marks a non-GameObject as destroyed at once:
            // it stays in its object's component list and gets no messages.
            if (obj is GameObject gameObject) Destroy(gameObject);
            else if (!IsNull(obj)) obj.m_Destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var root in EngineHost.sceneRoots.ToArray())
            {
                foreach (var go in EngineHost.Walk(root))
                {
                    if (!go.activeInHierarchy) continue;
                    foreach (var c in go.m_Components)
                        if (c is T tc) found.Add(tc);
                }
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        /// <summary>Lives in asset (prefab) space: no life cycle, not in the scene.</summary>
        internal bool m_IsAsset;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_IsAsset = EngineHost.assetDepth > 0;
            // Only RectTransform among the listed types has an effect here; Unity adds every
            // listed component, while this stub ignores the others.
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!m_IsAsset) EngineHost.sceneRoots.Add(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            EngineHost.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(RectTransform) == type)
            {
                if (!(m_Transform is RectTransform)) EngineHost.MakeRectTransform(this);
                return m_Transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is Behaviour b && EngineHost.IsLive(this) && activeInHierarchy)
                EngineHost.Activate(b);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
                if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>()
        {
            foreach (var go in EngineHost.Walk(this))
            {
                if (!go.activeInHierarchy) continue;
                var c = go.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            foreach (var go in EngineHost.Walk(this))
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                list.AddRange(go.m_Components.OfType<T>());
            }
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.activeInHierarchy) continue;
                var c = t.m_GameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>Calls the method of that name (no parameters) on every script of this object.</summary>
        public void SendMessage(string methodName)
        {
            bool received = false;
            foreach (var c in m_Components.ToArray())
            {
                // Unity sends no message to an inactive GameObject, but this stub calls the method
                // whatever the object's active state is, skipping only non-Behaviours and
                // destroyed components.
                if (!(c is Behaviour b) || c.m_Destroyed) continue;
                var m = EngineHost.FindMessage(c.GetType(), methodName);
                if (m == null) continue;
                received = true;
                EngineHost.Invoke(b, m);
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver! (" + name + ")");
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.m_Transform;

        public override string name
        {
            get => m_GameObject.name;
            set => m_GameObject.name = value;
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal bool m_Awoken;
        /// <summary>OnEnable has run and OnDisable has not since.</summary>
        internal bool m_Live;
        internal bool m_Started;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (!EngineHost.IsLive(m_GameObject) || m_Destroyed) return;
                if (value && m_GameObject.activeInHierarchy && !m_Live)
                {
                    m_Live = true;
                    EngineHost.Send(this, "OnEnable");
                }
                else if (!value && m_Live)
                {
                    m_Live = false;
                    EngineHost.Send(this, "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!EngineHost.IsLive(m_GameObject) || !m_GameObject.activeInHierarchy || m_Destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            EngineHost.coroutines.Add(c);
            c.lastFrame = EngineHost.frame;
            EngineHost.Advance(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) routine.Stop();
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        [SerializeField] internal Vector3 m_LocalPosition;
        [SerializeField] internal Vector3 m_LocalScale = Vector3.one;

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        /// <summary>Parent's position plus localPosition (no rotation or scale).</summary>
        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.position + m_LocalPosition;
            set => m_LocalPosition = m_Parent == null ? value : value - m_Parent.position;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public int childCount => m_Children.Count;

        public Transform GetChild(int index) => m_Children[index];

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this || (p != null && p.IsChildOf(this))) throw new InvalidOperationException("Cannot parent " + name + " under itself.");
            Vector3 world = position;
            Detach();
            m_Parent = p;
            if (p == null)
            {
                if (!m_GameObject.m_IsAsset) EngineHost.sceneRoots.Add(m_GameObject);
            }
            else
            {
                p.m_Children.Add(this);
                if (m_GameObject.m_IsAsset != p.m_GameObject.m_IsAsset)
                    foreach (var go in EngineHost.Walk(m_GameObject)) go.m_IsAsset = p.m_GameObject.m_IsAsset;
            }
            if (worldPositionStays) position = world;
            EngineHost.Refresh(m_GameObject);
        }

        public void DetachChildren()
        {
            foreach (Transform child in this) child.SetParent(null);
        }

        internal void Detach()
        {
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            else EngineHost.sceneRoots.Remove(m_GameObject);
            m_Parent = null;
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.m_Parent)
                if (t == p) return true;
            return false;
        }

        /// <summary>Child by name.</summary>
        public Transform Find(string n) => m_Children.FirstOrDefault(c => c.m_GameObject.name == n);

        List<Transform> Siblings => m_Parent != null ? m_Parent.m_Children : null;

        public int GetSiblingIndex()
        {
            if (m_Parent != null) return m_Parent.m_Children.IndexOf(this);
            return m_GameObject.m_IsAsset ? 0 : EngineHost.sceneRoots.IndexOf(m_GameObject);
        }

        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null)
            {
                if (m_GameObject.m_IsAsset) return;
                var roots = EngineHost.sceneRoots;
                roots.Remove(m_GameObject);
                roots.Insert(Math.Max(0, Math.Min(index, roots.Count)), m_GameObject);
                return;
            }
            var s = Siblings;
            s.Remove(this);
            s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public IEnumerator GetEnumerator() => m_Children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        [SerializeField] internal Vector2 m_SizeDelta = new Vector2(100, 100);

        /// <summary>Anchors sit at the parent's centre: anchoredPosition is localPosition's x and y.</summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(m_LocalPosition.x, m_LocalPosition.y);
            set => m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z);
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        /// <summary>Sized by sizeDelta, centred on the pivot.</summary>
        public Rect rect => new Rect(-m_SizeDelta.x / 2, -m_SizeDelta.y / 2, m_SizeDelta.x, m_SizeDelta.y);
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>Waits while keepWaiting is true, checked once a frame (DOTween's WaitForCompletion builds on it).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object waitOn;
        internal double resumeAt;
        internal int lastFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            stack.Clear();
        }
    }

    public static class Time
    {
        public static float time => (float)EngineHost.timeD;
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => EngineHost.frame;
    }

    public static class EngineHost
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> sceneRoots = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<GameObject> pendingDestroys = new List<GameObject>();
        internal static readonly List<(Animator animator, string message, double at)> animatorTimers = new List<(Animator, string, double)>();
        internal static int assetDepth;
        internal static bool building;
        internal static string activeSceneName = "";
        internal static double timeD;
        internal static int frame;

        public static event Action AfterUpdate;
        public static event Action SceneUnloading;
        public static bool QuitRequested { get; set; }

        /// <summary>Discards the current scene, then builds the next one and wakes its objects.</summary>
        public static void LoadScene(string name, Action build)
        {
            foreach (var root in sceneRoots.ToArray()) DestroyNow(root);
            sceneRoots.Clear();
            SceneUnloading?.Invoke();
            foreach (var c in coroutines) c.Stop();
            coroutines.Clear();
            behaviours.Clear();
            pendingDestroys.Clear();
            animatorTimers.Clear();
            // Unity keeps Time.time counting and Time.timeScale unchanged across scene loads, but
            // here each LoadScene restarts the clock at zero and resets the scale to 1.
            timeD = 0;
            Time.timeScale = 1f;
            Time.deltaTime = 0;
            Input.HostClear();
            activeSceneName = name;
            building = true;
            try
            {
                build();
            }
            finally
            {
                building = false;
            }
            foreach (var root in sceneRoots.ToArray()) Refresh(root);
        }

        /// <summary>Builds a prefab asset: nothing made inside runs a life cycle or joins the scene.</summary>
        public static GameObject BuildPrefab(string name, Action<GameObject> build)
        {
            assetDepth++;
            try
            {
                var root = new GameObject(name);
                build(root);
                return root;
            }
            finally
            {
                assetDepth--;
            }
        }

        /// <summary>One frame of 1/60 s.</summary>
        public static void Step()
        {
            frame++;
            Time.deltaTime = FrameTime * Time.timeScale;
            timeD += Time.deltaTime;
            Input.NextFrame();

            var snapshot = behaviours.ToArray();
            foreach (var b in snapshot)
                if (b.m_Live && !b.m_Started && !b.m_Destroyed)
                {
                    b.m_Started = true;
                    Send(b, "Start");
                }
            foreach (var b in snapshot)
            {
                if (!b.m_Live || b.m_Destroyed) continue;
                if (!b.m_Started)
                {
                    b.m_Started = true;
                    Send(b, "Start");
                    if (!b.m_Live || b.m_Destroyed) continue;
                }
                Send(b, "Update");
            }

            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.lastFrame >= frame || !Ready(c)) continue;
                c.lastFrame = frame;
                Advance(c);
            }
            coroutines.RemoveAll(c => c.done);

            TickAnimators();
            AfterUpdate?.Invoke();

            foreach (var b in behaviours.ToArray())
                if (b.m_Live && b.m_Started && !b.m_Destroyed) Send(b, "LateUpdate");

            for (int guard = 0; guard < 100 && pendingDestroys.Count > 0; guard++)
            {
                var due = pendingDestroys.ToList();
                pendingDestroys.Clear();
                foreach (var obj in due) DestroyNow(obj);
            }
        }

        /// <summary>Steps frames for that many seconds of unscaled time.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        // ---------------------------------------------------------------- life cycle

        internal static bool IsLive(GameObject go) => !go.m_IsAsset && !building && !go.m_Destroyed;

        internal static IEnumerable<GameObject> Walk(GameObject root)
        {
            yield return root;
            foreach (var child in root.m_Transform.m_Children.ToArray())
                foreach (var go in Walk(child.m_GameObject))
                    yield return go;
        }

        /// <summary>Brings the scripts of go and its children in line with activeInHierarchy.</summary>
        internal static void Refresh(GameObject go)
        {
            if (!IsLive(go)) return;
            if (go.activeInHierarchy)
            {
                foreach (var c in go.m_Components.ToArray())
                {
                    if (!go.activeInHierarchy) break;
                    if (c is Behaviour b) Activate(b);
                }
            }
            else
            {
                foreach (var c in go.m_Components.ToArray())
                {
                    if (c is Behaviour b && b.m_Live)
                    {
                        b.m_Live = false;
                        if (b is MonoBehaviour mb) StopCoroutines(mb);
                        Send(b, "OnDisable");
                    }
                }
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
                if (child.m_Parent == go.m_Transform) Refresh(child.m_GameObject);
        }

        internal static void Activate(Behaviour b)
        {
            if (b.m_Destroyed) return;
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                behaviours.Add(b);
                Send(b, "Awake");
            }
            if (b.m_Enabled && !b.m_Live && !b.m_Destroyed && b.m_GameObject.activeInHierarchy)
            {
                b.m_Live = true;
                Send(b, "OnEnable");
            }
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var c in coroutines)
                if (c.owner == mb) c.Stop();
        }

        internal static void DestroyNow(GameObject go)
        {
            if (go.m_Destroyed) return;
            var all = Walk(go).ToList();
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is Behaviour b && b.m_Live)
                    {
                        b.m_Live = false;
                        if (b is MonoBehaviour mb) StopCoroutines(mb);
                        Send(b, "OnDisable");
                    }
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is Behaviour b && b.m_Awoken && !b.m_Destroyed) Send(b, "OnDestroy");
            go.m_Transform.Detach();
            foreach (var g in all)
            {
                g.m_Destroyed = true;
                foreach (var c in g.m_Components) Forget(c);
            }
        }

        static void Forget(Component c)
        {
            c.m_Destroyed = true;
            if (c is Behaviour b)
            {
                b.m_Live = false;
                behaviours.Remove(b);
                if (b is MonoBehaviour mb) StopCoroutines(mb);
            }
        }

        internal static void MakeRectTransform(GameObject go)
        {
            var old = go.m_Transform;
            var rt = new RectTransform { m_GameObject = go, m_LocalPosition = old.m_LocalPosition, m_LocalScale = old.m_LocalScale };
            rt.m_Parent = old.m_Parent;
            rt.m_Children.AddRange(old.m_Children);
            foreach (var child in rt.m_Children) child.m_Parent = rt;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            go.m_Transform = rt;
            old.m_Destroyed = true;
        }

        // ---------------------------------------------------------------- messages

        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(Behaviour); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            messageCache[(type, name)] = m;
            return m;
        }

        internal static void Send(Behaviour b, string message)
        {
            var m = FindMessage(b.GetType(), message);
            if (m != null) Invoke(b, m);
        }

        internal static void Invoke(Behaviour b, MethodInfo m)
        {
            try
            {
                var result = m.Invoke(b, null);
                if (result is IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        // ---------------------------------------------------------------- coroutines

        static bool Ready(Coroutine c)
        {
            switch (c.waitOn)
            {
                case WaitForSeconds _:
                    return timeD >= c.resumeAt - 1e-6;
                case Coroutine other:
                    return other.done;
                default:
                    return true;
            }
        }

        /// <summary>Runs the coroutine up to its next yield.</summary>
        internal static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.Stop();
                    return;
                }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.done = true;
                        // A coroutine waiting on this one goes on in the same frame.
                        foreach (var waiting in coroutines.ToArray())
                            if (!waiting.done && waiting.waitOn == c)
                            {
                                waiting.waitOn = null;
                                waiting.lastFrame = frame;
                                Advance(waiting);
                            }
                        return;
                    }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitOn = y;
                if (y is WaitForSeconds w) c.resumeAt = timeD + w.m_Seconds;
                return;
            }
        }

        // ---------------------------------------------------------------- animators

        static void TickAnimators()
        {
            if (animatorTimers.Count == 0) return;
            var due = animatorTimers.Where(t => t.at <= timeD + 1e-6).ToList();
            animatorTimers.RemoveAll(t => t.at <= timeD + 1e-6);
            foreach (var t in due)
                if (!Object.IsNull(t.animator) && t.message != null) t.animator.gameObject.SendMessage(t.message);
        }

        // ---------------------------------------------------------------- instantiate

        internal static Object Clone(Object original, Transform parent)
        {
            var srcGo = original is GameObject g ? g : ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            bool asset = assetDepth > 0;
            if (parent != null) asset = parent.m_GameObject.m_IsAsset;
            var clone = CloneTree(srcGo, map, asset);
            clone.name = srcGo.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component sc)
                {
                    var dc = (Component)pair.Value;
                    CopyFields(sc, dc, sc.GetType(), map);
                    if (sc is Behaviour sb) ((Behaviour)dc).m_Enabled = sb.m_Enabled;
                }
            if (parent != null)
            {
                clone.m_Transform.m_Parent = parent;
                parent.m_Children.Add(clone.m_Transform);
            }
            else
            {
                clone.m_Transform.m_LocalPosition = srcGo.m_Transform.position;
                if (!asset) sceneRoots.Add(clone);
            }
            Refresh(clone);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, bool asset)
        {
            var go = new GameObject(src.name, src.m_Transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            if (!go.m_IsAsset) sceneRoots.Remove(go);
            go.m_IsAsset = asset;
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            foreach (var c in src.m_Components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_GameObject = go;
                go.m_Components.Add(nc);
                map[c] = nc;
            }
            foreach (var child in src.m_Transform.m_Children)
            {
                var cc = CloneTree(child.m_GameObject, map, asset);
                cc.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(cc.m_Transform);
            }
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The fields Unity would serialize: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!CanSerialize(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            fields = list.ToArray();
            fieldCache[type] = fields;
            return fields;
        }

        static bool CanSerialize(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && CanSerialize(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return CanSerialize(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericType) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsSerializable;
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(type))
                f.SetValue(dst, CloneValue(f.GetValue(src), map));
        }

        static object CloneValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return v;
                case Array a:
                {
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map), i);
                    return na;
                }
                case IList l when v.GetType().IsGenericType:
                {
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in l) nl.Add(CloneValue(item, map));
                    return nl;
                }
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum) return v;
            if (type.IsValueType && type.Namespace != null && type.Namespace.StartsWith("UnityEngine")) return v;
            object copy = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                ? RuntimeHelpers.GetUninitializedObject(type)
                : Activator.CreateInstance(type, true);
            CopyFields(v, copy, type, map);
            return copy;
        }
    }
}
