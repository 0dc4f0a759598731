// Stand-in for the Unity engine, which can't be had here: a plain in-memory world of game objects and axis-aligned
// box colliders, with only the engine members that the plugin, the other stand-ins, the example and the tests call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        /// <summary>
        /// A zero vector gives NaN components here, since it divides by a zero magnitude; Unity
        /// returns the zero vector for near-zero lengths. A Ray built with a zero direction
        /// inherits the NaNs.
        /// </summary>
        public Vector3 normalized => this * (1f / magnitude);

        public float this[int axis]
        {
            // Any index other than 0 or 1 reads and writes z here; Unity throws
            // IndexOutOfRangeException.
            get => axis == 0 ? x : axis == 1 ? y : z;
            set { if (axis == 0) x = value; else if (axis == 1) y = value; else z = value; }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    /// <summary>Colliders are axis-aligned here, so the only rotation is none.</summary>
    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public struct Bounds
    {
        public Vector3 center, extents;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        /// <summary>Grows the size by the amount, half on each side.</summary>
        public void Expand(Vector3 amount) => extents += amount * 0.5f;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Object
    {
        private static int _lastId;
        private readonly int _id = ++_lastId;
        internal bool destroyed;

        public virtual string name { get; set; }

        public int GetInstanceID() => _id;

        /// <summary>A game object goes with its components and children; it is destroyed at once here.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is not null) obj.destroyed = true;
        }

        /// <summary>
        /// A component destroyed on its own keeps its place in its object's list, so it is still
        /// returned here. Unity stops finding it once it is destroyed.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.Live.SelectMany(go => go.Components.Prepend<Object>(go)).OfType<T>().ToArray();

        /// <summary>As in Unity, a destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aGone = a is null || a.destroyed, bGone = b is null || b.destroyed;
            return aGone || bGone ? aGone && bGone : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Equals here is reference equality only, so a destroyed object does not equal null
        /// through it, unlike with ==. Unity's Equals treats a destroyed object as null as well.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => _id;
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();

        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Live.Add(this);
        }

        public Transform transform { get; }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>() where T : Component
        {
            for (Transform t = transform; t is not null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found is not null) return found;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component =>
            Components.OfType<T>().Concat(transform.Children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>()))
                .ToArray();

        /// <summary>The live object with this name, or null.</summary>
        public static GameObject Find(string name) => Live.FirstOrDefault(go => go.name == name);

        internal void DestroyTree()
        {
            foreach (Transform child in transform.Children.ToList()) child.gameObject.DestroyTree();
            foreach (Component component in Components) component.destroyed = true;
            destroyed = true;
            Live.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() where T : Component => gameObject.GetComponentInParent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component =>
            gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class MonoBehaviour : Component
    {
    }

    /// <summary>Positions are world positions: moving a parent does not move its children.</summary>
    public sealed class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> Children = new List<Transform>();

        public Vector3 position { get; set; }
        public Vector3 forward { get; set; } = new Vector3(0f, 0f, 1f);

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?.Children.Remove(this);
                _parent = value;
                value?.Children.Add(this);
            }
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t is not null; t = t._parent)
                if (ReferenceEquals(t, other)) return true;
            return false;
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public abstract Bounds bounds { get; }

        /// <summary>As in Unity, a ray that starts inside the collider does not hit it.</summary>
        public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            Bounds box = bounds;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int face = -1;
            for (int axis = 0; axis < 3; axis++)
            {
                float origin = ray.origin[axis], direction = ray.direction[axis];
                if (Math.Abs(direction) < 1e-7f)
                {
                    if (origin < box.min[axis] || origin > box.max[axis]) return false;
                    continue;
                }
                float t1 = (box.min[axis] - origin) / direction, t2 = (box.max[axis] - origin) / direction;
                if (Math.Min(t1, t2) > enter) { enter = Math.Min(t1, t2); face = axis; }
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            if (face < 0 || enter < 0f || enter > exit || enter > maxDistance) return false;
            Vector3 normal = Vector3.zero;
            normal[face] = -Math.Sign(ray.direction[face]);
            hit = new RaycastHit { point = ray.GetPoint(enter), normal = normal, distance = enter, collider = this };
            return true;
        }

        public Vector3 ClosestPoint(Vector3 position)
        {
            Bounds box = bounds;
            for (int axis = 0; axis < 3; axis++)
                position[axis] = Math.Clamp(position[axis], box.min[axis], box.max[axis]);
            return position;
        }
    }

    /// <summary>A box whose center is a world position.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size;

        public override Bounds bounds => new Bounds(center, size);
    }

    public static class Physics
    {
        private static List<Collider> Colliders(int layerMask, QueryTriggerInteraction query) =>
            GameObject.Live.SelectMany(go => go.Components.OfType<Collider>())
                .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0
                            && !(c.isTrigger && query == QueryTriggerInteraction.Ignore))
                .ToList();

        private static int Fill<T>(IEnumerable<T> found, T[] results)
        {
            int count = 0;
            foreach (T item in found.Take(results.Length)) results[count++] = item;
            return count;
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var ray = new Ray(origin, direction);
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders(layerMask, queryTriggerInteraction))
                if (c.Raycast(ray, out RaycastHit hit, maxDistance)) hits.Add(hit);
            return Fill(hits, results);
        }

        /// <summary>
        /// orientation is ignored here; Unity rotates the query box by it.
        /// </summary>
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results,
            Quaternion orientation, int mask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 min = center - halfExtents, max = center + halfExtents;
            return Fill(Colliders(mask, queryTriggerInteraction).Where(c =>
                Enumerable.Range(0, 3).All(a => c.bounds.min[a] <= max[a] && c.bounds.max[a] >= min[a])), results);
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Colliders(layerMask, queryTriggerInteraction)
                .Where(c => (c.ClosestPoint(position) - position).magnitude <= radius), results);
    }

    public struct LayerMask
    {
        /// <summary>
        /// Default is 0 as in Unity, but the other layers are simply numbered 1 to 5 by their
        /// position here, whereas a Unity project assigns its own layer numbers.
        /// </summary>
        private static readonly string[] Names =
            { "Default", "terrain", "piece", "piece_nonsolid", "static_solid", "Default_small" };

        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);

        public static string LayerToName(int layer) => layer >= 0 && layer < Names.Length ? Names[layer] : "";

        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
    }

    /// <summary>The host advances both, once a frame.</summary>
    public static class Time
    {
        /// <summary>
        /// Both are settable here; in Unity they are read-only and the engine advances them.
        /// </summary>
        public static float unscaledTime { get; set; }
        public static int frameCount { get; set; }
    }
}
