// Stand-in for the Unity engine's object model (UnityEngine.dll): objects, components, the
// MonoBehaviour life cycle, the transform hierarchy, time and the log. Nothing is drawn.
// The host's part is Engine: one call runs one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;
        internal bool keptOnLoad;

        public virtual string name { get => objectName; set => objectName = value; }

        /// <summary>Takes effect at the end of the frame, as in Unity.</summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            target.keptOnLoad = true;
            if (target is Component c) c.gameObject.keptOnLoad = true;
        }

        /// <summary>Those on active objects, as in Unity.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().Where(c => !c.destroyed).ToArray();

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// Equals compares references only, so a destroyed object's Equals(null) is false in this
        /// stub, while in Unity Equals goes through the same null-aware check as ==.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public Transform transform { get; }
        public int layer;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            Engine.objects.Add(this);
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(type);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Neither SetActive nor the enabled flag calls OnEnable or OnDisable in this stub; Unity
        /// calls them when an object's active state changes.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour) Engine.Added(behaviour);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, found, includeInactive);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.components.OfType<T>());
            foreach (var child in t.children) Collect(child, found, includeInactive);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal float resumeAt;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { routine = routine, owner = this };
            Engine.Step(coroutine);
            return coroutine;
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => parentTransform;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 local) => position + rotation * Vector3.Scale(lossyScale, local);

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 s = lossyScale, p = Quaternion.Inverse(rotation) * (world - position);
            return new Vector3(s.x == 0f ? 0f : p.x / s.x, s.y == 0f ? 0f : p.y / s.y, s.z == 0f ? 0f : p.z / s.z);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            // Only world position and rotation are kept; Unity's SetParent with worldPositionStays
            // also adjusts localScale to keep the world scale.
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        /// <summary>
        /// Only a direct child with exactly this name is found; Unity's Find also takes a
        /// slash-separated path to deeper children.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, offsetMin, offsetMax, sizeDelta;

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = value;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    /// <summary>
    /// The host's frame loop. Frame(dt) advances time, then runs FixedUpdate, Update, the
    /// coroutines and LateUpdate of every active and enabled behaviour (Start first, once),
    /// then destroys what was destroyed during the frame.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> pending = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> callbacks = new Dictionary<(Type, string), MethodInfo>();
        private static double clock;

        public static void Frame(float dt)
        {
            Time.frameCount++;
            Time.deltaTime = dt;
            clock += dt;
            Time.time = (float)clock;
            // FixedUpdate runs once per frame with the frame's deltaTime; Unity runs it on a fixed
            // timestep, zero or more times per frame, where deltaTime reads fixedDeltaTime.
            Broadcast("FixedUpdate");
            Broadcast("Update");
            foreach (var coroutine in coroutines.ToArray())
                if (Time.time >= coroutine.resumeAt) Step(coroutine);
            Broadcast("LateUpdate");
            DestroyPending();
        }

        /// <summary>Runs frames of dt until the given seconds have passed.</summary>
        public static void Run(float seconds, float dt = 0.02f)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += dt) Frame(dt);
        }

        /// <summary>Destroys every object not kept with DontDestroyOnLoad (nor under one), now (a new scene).</summary>
        public static void Reset()
        {
            foreach (var go in objects.Where(o => !Kept(o))) pending.Add(go);
            DestroyPending();
        }

        private static bool Kept(GameObject go) => go.keptOnLoad || go.transform.parent != null && Kept(go.transform.parent.gameObject);

        internal static void Added(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
            // Awake runs at once even when the object is inactive, as with the cards BuildCard
            // makes; Unity waits until the object first becomes active.
            Call(behaviour, "Awake");
        }

        internal static void Destroy(Object obj)
        {
            if (!(obj is null)) pending.Add(obj);
        }

        internal static void Step(Coroutine coroutine)
        {
            coroutines.Remove(coroutine);
            // Only a destroyed owner stops a coroutine in this stub, so coroutines of inactive
            // objects keep running; Unity stops them when the owner's GameObject is deactivated.
            if (coroutine.owner == null) return;
            bool more;
            try { more = coroutine.routine.MoveNext(); }
            catch (Exception e) { Report(coroutine.owner, e); return; }
            if (!more) return;
            coroutine.resumeAt = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : Time.time + 1e-5f;
            coroutines.Add(coroutine);
        }

        private static bool Runs(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        private static void Broadcast(string callback)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (!Runs(b)) continue;
                if (!b.started)
                {
                    b.started = true;
                    Call(b, "Start");
                    if (!Runs(b)) continue;
                }
                Call(b, callback);
            }
        }

        private static void DestroyPending()
        {
            while (pending.Count > 0)
            {
                var obj = pending[0];
                pending.RemoveAt(0);
                if (obj.destroyed) continue;
                if (obj is GameObject go)
                {
                    foreach (var child in go.transform.children.ToArray()) pending.Insert(0, child.gameObject);
                    foreach (var component in go.components.ToArray()) Finish(component);
                    go.destroyed = true;
                    go.transform.SetParent(null);
                    objects.Remove(go);
                }
                else if (obj is Component component)
                {
                    Finish(component);
                    component.gameObject.components.Remove(component);
                }
                else obj.destroyed = true;
            }
        }

        private static void Finish(Component component)
        {
            if (component is MonoBehaviour b)
            {
                Call(b, "OnDestroy");
                behaviours.Remove(b);
                coroutines.RemoveAll(c => c.owner == b);
            }
            component.destroyed = true;
        }

        private static void Call(MonoBehaviour b, string name)
        {
            var key = (b.GetType(), name);
            if (!callbacks.TryGetValue(key, out var method))
            {
                for (var t = b.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                callbacks[key] = method;
            }
            if (method == null) return;
            try { method.Invoke(b, null); }
            catch (TargetInvocationException e) { Report(b, e.InnerException); }
        }

        // As in Unity, an exception in one script is logged and the frame goes on.
        private static void Report(MonoBehaviour b, Exception e) =>
            Console.WriteLine("Exception in " + b.GetType().Name + ": " + e);
    }
}
