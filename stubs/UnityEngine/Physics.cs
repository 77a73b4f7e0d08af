// Stand-in for the Unity engine's physics (not the engine itself): sphere, capsule and box colliders,
// raycasts and sphere overlaps against them, and trigger messages between overlapping colliders,
// checked after every FixedUpdate. Nothing falls or collides; only the shapes are kept.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Layer bits. The layer names are the project's settings: the start registers them.</summary>
    public struct LayerMask
    {
        static readonly string[] _names = new string[32];
        static LayerMask()
        {
            _names[0] = "Default"; _names[1] = "TransparentFX"; _names[2] = "Ignore Raycast"; _names[4] = "Water"; _names[5] = "UI";
        }

        int _mask;
        public int value { get { return _mask; } set { _mask = value; } }
        public static implicit operator int(LayerMask mask) { return mask._mask; }
        public static implicit operator LayerMask(int mask) { return new LayerMask { _mask = mask }; }

        /// <summary>The start's part: names a layer (0–31), as the project settings do.</summary>
        public static void Register(int layer, string name) { _names[layer] = name; }
        public static int NameToLayer(string name) { return Array.IndexOf(_names, name); }
        public static int GetMask(params string[] names)
        {
            int mask = 0;
            foreach (var name in names)
            {
                var layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public struct Ray
    {
        Vector3 _direction;
        public Vector3 origin;
        public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; _direction = direction.normalized; }
        public Vector3 GetPoint(float distance) { return origin + _direction * distance; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;
        public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }
        /// <summary>False when the ray runs parallel to the plane or away from it; enter is then 0 or negative.</summary>
        public bool Raycast(Ray ray, out float enter)
        {
            var along = Vector3.Dot(ray.direction, normal);
            var from = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Abs(along) < 1e-6f) { enter = 0; return false; }
            enter = from / along;
            return enter > 0;
        }
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size { get { return extents * 2; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
        public bool Intersects(Bounds b)
        {
            return min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
        }
        public Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 lo = min, hi = max;
            return new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));
        }
        internal static Bounds FromMinMax(Vector3 lo, Vector3 hi) { return new Bounds((lo + hi) * 0.5f, hi - lo); }
    }

    /// <summary>
    /// A shape in world space, read from the transform each time: a core (a point, a segment or a box)
    /// grown by a radius. Distance is exact for the three kinds, which raycasts and overlaps use.
    /// </summary>
    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        static Collider() { Simulation.Hook(); }

        public Bounds bounds { get { return Shape().Bounds(); } }
        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }

        internal abstract Shape Shape();
        internal bool TakesPart { get { return enabled && !destroyed && gameObject.activeInHierarchy; } }

        internal static float MaxAbs(Vector3 v) { return Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z))); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Shape Shape()
        {
            var c = transform.TransformPoint(center);
            return new Shape { a = c, b = c, radius = radius * MaxAbs(transform.lossyScale) };
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>The axis the capsule runs along: 0 x, 1 y, 2 z.</summary>
        public int direction = 1;

        internal override Shape Shape()
        {
            var scale = transform.lossyScale;
            var axis = Vector3.zero;
            axis[direction] = 1;
            float across = 0;
            for (int i = 0; i < 3; i++) if (i != direction) across = Mathf.Max(across, Mathf.Abs(scale[i]));
            var r = radius * across;
            var half = Mathf.Max(0, height * Mathf.Abs(scale[direction]) / 2 - r);
            var c = transform.TransformPoint(center);
            var d = transform.rotation * axis;
            return new Shape { a = c - d * half, b = c + d * half, radius = r };
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Shape Shape()
        {
            var s = transform.lossyScale;
            var half = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) * 0.5f;
            var c = transform.TransformPoint(center);
            return new Shape { a = c, b = c, box = true, half = half, rotation = transform.rotation };
        }
    }

    /// <summary>A collider's shape in world space: the segment a–b (a point when a = b) grown by radius, or a box.</summary>
    internal struct Shape
    {
        public Vector3 a, b, half;
        public float radius;
        public bool box;
        public Quaternion rotation;

        public Bounds Bounds()
        {
            if (box)
            {
                var e = Abs(rotation * new Vector3(half.x, 0, 0)) + Abs(rotation * new Vector3(0, half.y, 0)) + Abs(rotation * new Vector3(0, 0, half.z));
                return new Bounds(a, e * 2);
            }
            var r = new Vector3(radius, radius, radius);
            return UnityEngine.Bounds.FromMinMax(Min(a, b) - r, Max(a, b) + r);
        }

        /// <summary>Distance from p to the core (the box, the point or the segment), not counting the radius.</summary>
        public float CoreDistance(Vector3 p)
        {
            if (box)
            {
                var q = Quaternion.Inverse(rotation) * (p - a);
                var d = Abs(q) - half;
                var outside = Max(d, Vector3.zero).magnitude;
                return outside + Mathf.Min(Mathf.Max(d.x, Mathf.Max(d.y, d.z)), 0);
            }
            return (p - OnSegment(p)).magnitude;
        }

        /// <summary>Signed distance from p to the surface: negative inside.</summary>
        public float Distance(Vector3 p) { return CoreDistance(p) - radius; }

        Vector3 OnSegment(Vector3 p)
        {
            var ab = b - a;
            var len = ab.sqrMagnitude;
            if (len < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        /// <summary>
        /// Whether two shapes overlap. A point or segment core is tested against the other's distance
        /// (convex along a segment, so a golden-section search finds its least value); two boxes are
        /// compared by their bounds.
        /// </summary>
        public static bool Overlap(Shape s, Shape t)
        {
            if (s.box && t.box) return s.Bounds().Intersects(t.Bounds());
            if (s.box) { var x = s; s = t; t = x; }
            float reach = s.radius + t.radius;
            if ((s.a - s.b).sqrMagnitude < 1e-12f) return t.CoreDistance(s.a) < reach;
            float lo = 0, hi = 1;
            const float g = 0.618034f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = hi - (hi - lo) * g, m2 = lo + (hi - lo) * g;
                if (t.CoreDistance(Vector3.Lerp(s.a, s.b, m1)) < t.CoreDistance(Vector3.Lerp(s.a, s.b, m2))) hi = m2; else lo = m1;
            }
            return t.CoreDistance(Vector3.Lerp(s.a, s.b, (lo + hi) / 2)) < reach;
        }

        static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
        static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z)); }
        static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z)); }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        static readonly HashSet<int> _ignoredLayerPairs = new HashSet<int>();
        static HashSet<Pair> _touching = new HashSet<Pair>();

        static Physics() { Simulation.Hook(); }

        /// <summary>The project's layer collision matrix: colliders on these two layers send each other no trigger messages.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            var key = Math.Min(layer1, layer2) * 32 + Math.Max(layer1, layer2);
            if (ignore) _ignoredLayerPairs.Add(key); else _ignoredLayerPairs.Remove(key);
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return _ignoredLayerPairs.Contains(Math.Min(layer1, layer2) * 32 + Math.Max(layer1, layer2));
        }

        // ---- queries ---------------------------------------------------------------------

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray.origin, ray.direction, out hitInfo); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, layerMask);
        }

        /// <summary>
        /// The nearest collider on the mask that the ray enters within maxDistance (triggers too, as
        /// the engine's default is). A collider the ray starts inside is not hit.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            var dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            bool found = false;
            foreach (var c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var shape = c.Shape();
                float t0, t1;
                if (!Slab(shape.Bounds(), origin, dir, out t0, out t1)) continue;
                t1 = Mathf.Min(t1, found ? hitInfo.distance : maxDistance);
                if (t0 > t1 || shape.Distance(origin) <= 0) continue;
                // Sphere tracing: each step is the distance to the surface, so it never steps through it.
                float t = Mathf.Max(t0, 0);
                for (int i = 0; i < 200 && t <= t1; i++)
                {
                    var d = shape.Distance(origin + dir * t);
                    if (d < 1e-4f)
                    {
                        hitInfo = new RaycastHit { point = origin + dir * t, distance = t, collider = c };
                        found = true;
                        break;
                    }
                    t += d;
                }
            }
            return found;
        }

        /// <summary>Every collider on the mask that touches or lies inside the sphere (triggers too).</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            return Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && c.Shape().Distance(position) <= radius).ToArray();
        }

        static IEnumerable<Collider> Colliders()
        {
            foreach (var go in Engine.Objects.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (c is Collider col && col.TakesPart) yield return col;
        }

        /// <summary>Where the ray is inside the box's bounds: from t0 to t1 along it.</summary>
        static bool Slab(Bounds b, Vector3 o, Vector3 d, out float t0, out float t1)
        {
            t0 = float.NegativeInfinity; t1 = float.PositiveInfinity;
            Vector3 lo = b.min, hi = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float a = (lo[i] - o[i]) / d[i], z = (hi[i] - o[i]) / d[i];
                if (a > z) { var x = a; a = z; z = x; }
                t0 = Mathf.Max(t0, a); t1 = Mathf.Min(t1, z);
            }
            return t0 <= t1 && t1 >= 0;
        }

        // ---- triggers --------------------------------------------------------------------

        struct Pair : IEquatable<Pair>
        {
            public Collider a, b;
            public Pair(Collider x, Collider y) { if (x.GetInstanceID() < y.GetInstanceID()) { a = x; b = y; } else { a = y; b = x; } }
            public bool Equals(Pair o) { return ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b); }
            public override bool Equals(object o) { return o is Pair p && Equals(p); }
            public override int GetHashCode() { return a.GetInstanceID() * 397 ^ b.GetInstanceID(); }
        }

        /// <summary>
        /// After each FixedUpdate: every pair of overlapping colliders, at least one a trigger, on two
        /// objects whose layers may meet, gets OnTriggerEnter the first step, OnTriggerStay each step
        /// after, and OnTriggerExit when they part. Each object's scripts are sent the other collider.
        /// A collider that is switched off, deactivated or destroyed leaves its pairs without an exit,
        /// as in the engine.
        /// </summary>
        internal static void StepTriggers()
        {
            var all = Colliders().Select(c => new KeyValuePair<Collider, Shape>(c, c.Shape())).ToList();
            var bounds = all.Select(p => p.Value.Bounds()).ToList();
            var now = new HashSet<Pair>();
            for (int i = 0; i < all.Count; i++)
            {
                if (!all[i].Key.isTrigger) continue;
                for (int j = 0; j < all.Count; j++)
                {
                    var other = all[j].Key;
                    if (i == j || (other.isTrigger && j < i) || other.gameObject == all[i].Key.gameObject) continue;
                    if (GetIgnoreLayerCollision(all[i].Key.gameObject.layer, other.gameObject.layer)) continue;
                    if (bounds[i].Intersects(bounds[j]) && Shape.Overlap(all[i].Value, all[j].Value)) now.Add(new Pair(all[i].Key, other));
                }
            }
            var before = _touching;
            _touching = now;
            foreach (var pair in now) Send(pair, before.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in before)
                if (!now.Contains(pair) && pair.a.TakesPart && pair.b.TakesPart) Send(pair, "OnTriggerExit");
        }

        static void Send(Pair pair, string message)
        {
            if (!pair.a.TakesPart || !pair.b.TakesPart) return;
            Engine.Send(pair.a.gameObject, message, pair.b, false);
            if (pair.a.TakesPart && pair.b.TakesPart) Engine.Send(pair.b.gameObject, message, pair.a, false);
        }
    }

    /// <summary>
    /// What the stand-in moves on after each FixedUpdate (the engine's physics step): navigation
    /// agents walk, animators play, then the trigger pairs are checked.
    /// </summary>
    internal static class Simulation
    {
        static bool _hooked;
        internal static void Hook()
        {
            if (_hooked) return;
            _hooked = true;
            Engine.FixedStep += () =>
            {
                AI.NavMeshAgent.StepAll();
                Animator.StepAll();
                Physics.StepTriggers();
            };
        }
    }
}
