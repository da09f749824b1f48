// Stand-in for Unity's 2D physics (UnityEngine): Collider2D, CircleCollider2D, BoxCollider2D,
// Rigidbody2D, RaycastHit2D and the Physics2D queries. The queries are real geometry over the
// enabled colliders of active live objects: a circle's centre is its offset transformed by the
// object's transform and its radius is scaled by the larger of |lossyScale.x|, |lossyScale.y|;
// a box is a rectangle rotated with the transform and scaled by |lossyScale|. Once a frame
// Physics2D.Step moves the rigidbodies by their velocities (no collision response) and sends
// OnTriggerEnter2D / OnTriggerStay2D / OnTriggerExit2D for pairs where a collider is a trigger.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum RigidbodyType2D { Dynamic = 0, Static = 2 }

public abstract class Collider2D : Behaviour
{
    [SerializeField] private bool m_IsTrigger;
    [SerializeField] private Vector2 m_Offset;

    public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }

    // The Rigidbody2D on this object or its nearest parent that has one.
    public Rigidbody2D attachedRigidbody
    {
        get
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var rb = t.gameObject.GetComponent<Rigidbody2D>();
                if (rb != null) return rb;
            }
            return null;
        }
    }

    internal abstract Physics2D.Shape WorldShape();
    internal Vector2 WorldCenter() => transform.TransformPoint(m_Offset);
}

public class CircleCollider2D : Collider2D
{
    [SerializeField] private float m_Radius = 0.5f;
    public float radius { set => m_Radius = value; }

    internal override Physics2D.Shape WorldShape()
    {
        var s = transform.lossyScale;
        return Physics2D.Shape.Circle(WorldCenter(), m_Radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)));
    }
}

public class BoxCollider2D : Collider2D
{
    [SerializeField] private Vector2 m_Size = Vector2.one;
    public Vector2 size { set => m_Size = value; }

    internal override Physics2D.Shape WorldShape()
    {
        var s = transform.lossyScale;
        var rot = transform.rotation;
        var half = new Vector2(Math.Abs(m_Size.x * s.x) * 0.5f, Math.Abs(m_Size.y * s.y) * 0.5f);
        return Physics2D.Shape.Box(WorldCenter(), rot * Vector3.right, rot * Vector3.up, half);
    }
}

// A 2D body. Physics2D.Step moves it by its velocity once a frame (Dynamic bodies get gravity
// and drag); there is no collision response.
public sealed class Rigidbody2D : Component
{
    [SerializeField] private RigidbodyType2D m_BodyType;
    [SerializeField] private bool m_Simulated = true;
    [SerializeField] private float m_LinearDrag;
    [SerializeField] private float m_GravityScale = 1f;
    [SerializeField] private Vector2 m_Velocity;

    public bool simulated => m_Simulated;
    public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
    // Degrees about z.
    public float rotation { get => transform.eulerAngles.z; set => transform.rotation = Quaternion.Euler(0f, 0f, value); }

    internal void Integrate(float dt, Vector2 gravity)
    {
        if (m_BodyType == RigidbodyType2D.Static) return;
        if (m_BodyType == RigidbodyType2D.Dynamic)
        {
            m_Velocity += gravity * m_GravityScale * dt;
            m_Velocity *= 1f / (1f + dt * m_LinearDrag);
        }
        if (m_Velocity != Vector2.zero) position += m_Velocity * dt;
    }
}

public struct RaycastHit2D
{
    internal Collider2D hitCollider;
    internal float hitDistance;

    public Transform transform
    {
        get
        {
            if (hitCollider == null) return null;
            var rb = hitCollider.attachedRigidbody;
            return rb != null ? rb.transform : hitCollider.transform;
        }
    }
}

public static class Physics2D
{
    public const int IgnoreRaycastLayer = 1 << 2;
    public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

    private static readonly Vector2 DefaultGravity = new Vector2(0f, -9.81f);
    private static HashSet<Pair> touching = new HashSet<Pair>();

    static Physics2D() => Host.Engine.Resetting += () => { touching = new HashSet<Pair>(); gravity = DefaultGravity; };

    public static Vector2 gravity { get; set; } = DefaultGravity;

    public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers,
        float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
        Overlapping(Shape.Circle(point, radius), layerMask, minDepth, maxDepth).ToArray();

    // Fills results with up to results.Length colliders; returns how many.
    public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers,
        float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
        Fill(Overlapping(Shape.Circle(point, radius), layerMask, minDepth, maxDepth), results);

    // Colliders overlapping the axis-aligned rectangle with corners pointA and pointB.
    public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers,
        float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity) =>
        Overlapping(Shape.Box((pointA + pointB) * 0.5f, Vector2.right, Vector2.up, new Vector2(Math.Abs(pointB.x - pointA.x), Math.Abs(pointB.y - pointA.y)) * 0.5f),
            layerMask, minDepth, maxDepth).ToArray();

    // Every collider the ray crosses within distance, nearest first (one it starts inside at distance 0).
    public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity,
        int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
    {
        var hits = new List<RaycastHit2D>();
        if (direction.sqrMagnitude == 0f || distance < 0f) return hits.ToArray();
        var dir = direction.normalized;
        foreach (var c in Colliders(layerMask, minDepth, maxDepth))
            if (c.WorldShape().Ray(origin, dir, out var t) && !(t > distance)) hits.Add(new RaycastHit2D { hitCollider = c, hitDistance = t });
        return hits.OrderBy(h => h.hitDistance).ToArray();
    }

    private static int Fill(IEnumerable<Collider2D> found, Collider2D[] results)
    {
        var n = 0;
        foreach (var c in found)
        {
            if (n >= results.Length) break;
            results[n++] = c;
        }
        return n;
    }

    private static IEnumerable<Collider2D> Overlapping(Shape shape, int layerMask, float minDepth, float maxDepth) =>
        Colliders(layerMask, minDepth, maxDepth).Where(c => shape.Overlaps(c.WorldShape()));

    // The enabled colliders of active live objects (not those of a body that is not simulated).
    private static IEnumerable<Collider2D> AllColliders()
    {
        foreach (var go in Host.Engine.Live().ToArray())
        {
            if (!go.activeInHierarchy) continue;
            foreach (var c in go.components)
            {
                if (!(c is Collider2D col) || col.destroyed || !col.enabled) continue;
                var rb = col.attachedRigidbody;
                if (rb != null && !rb.simulated) continue;
                yield return col;
            }
        }
    }

    private static IEnumerable<Collider2D> Colliders(int layerMask, float minDepth, float maxDepth) => AllColliders().Where(c =>
    {
        if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
        var z = c.transform.position.z;
        return z >= minDepth && z <= maxDepth;
    });

    private struct Pair : IEquatable<Pair>
    {
        public readonly Collider2D a, b;

        public Pair(Collider2D x, Collider2D y)
        {
            if (x.GetInstanceID() < y.GetInstanceID()) { a = x; b = y; }
            else { a = y; b = x; }
        }

        public bool Equals(Pair other) => ReferenceEquals(a, other.a) && ReferenceEquals(b, other.b);
        public override bool Equals(object obj) => obj is Pair p && Equals(p);
        public override int GetHashCode() => a.GetInstanceID() * 397 ^ b.GetInstanceID();
    }

    // Called by the engine loop once a frame: moves the rigidbodies, then sends OnTriggerEnter2D when
    // a pair (at least one a trigger; not on the same object or body) starts overlapping,
    // OnTriggerStay2D while it overlaps, OnTriggerExit2D when it stops or one of its colliders goes
    // away (disabled, inactive or destroyed).
    internal static void Step()
    {
        var dt = Time.deltaTime;
        foreach (var go in Host.Engine.Live().ToArray())
        {
            if (!go.activeInHierarchy) continue;
            foreach (var c in go.components.ToArray())
                if (c is Rigidbody2D rb && !rb.destroyed && rb.simulated) rb.Integrate(dt, gravity);
        }

        var colliders = AllColliders().ToArray();
        var shapes = colliders.Select(c => c.WorldShape()).ToArray();
        var bodies = colliders.Select(c => c.attachedRigidbody).ToArray();
        var now = new HashSet<Pair>();
        for (var i = 0; i < colliders.Length; i++)
        {
            for (var j = i + 1; j < colliders.Length; j++)
            {
                var a = colliders[i];
                var b = colliders[j];
                if (!a.isTrigger && !b.isTrigger) continue;
                if (a.gameObject == b.gameObject) continue;
                if (bodies[i] != null && bodies[i] == bodies[j]) continue;
                if (shapes[i].Overlaps(shapes[j])) now.Add(new Pair(a, b));
            }
        }

        var before = touching;
        touching = now;
        foreach (var p in before)
            if (!now.Contains(p)) Send(p, "OnTriggerExit2D");
        foreach (var p in now)
            Send(p, before.Contains(p) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
    }

    private static void Send(Pair p, string message)
    {
        SendTo(p.a, p.b, message);
        SendTo(p.b, p.a, message);
    }

    // Calls the message on the MonoBehaviours of the collider's object and of its body's object.
    private static void SendTo(Collider2D self, Collider2D other, string message)
    {
        var go = self.gameObject;
        if (go == null) return;
        var targets = new List<GameObject> { go };
        var rb = self.attachedRigidbody;
        if (rb != null && rb.gameObject != go) targets.Add(rb.gameObject);
        foreach (var target in targets)
        {
            if (!target.activeInHierarchy) continue;
            foreach (var c in target.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Host.Engine.CallByName(mb, message, other);
        }
    }

    // A world shape: a circle, or a rectangle with unit axes and half extents.
    internal struct Shape
    {
        private bool circle;
        private float radius;
        private Vector2 center, axisX, axisY, half;

        public static Shape Circle(Vector2 center, float radius) => new Shape { circle = true, center = center, radius = Math.Abs(radius) };

        public static Shape Box(Vector2 center, Vector2 axisX, Vector2 axisY, Vector2 half)
        {
            axisX = axisX.sqrMagnitude > 0f ? axisX.normalized : Vector2.right;
            axisY = axisY.sqrMagnitude > 0f ? axisY.normalized : new Vector2(-axisX.y, axisX.x);
            return new Shape { circle = false, center = center, axisX = axisX, axisY = axisY, half = half };
        }

        private Vector2 ToLocal(Vector2 p)
        {
            var d = p - center;
            return new Vector2(Vector2.Dot(d, axisX), Vector2.Dot(d, axisY));
        }

        public bool Contains(Vector2 p)
        {
            if (circle) return (p - center).sqrMagnitude <= radius * radius;
            var l = ToLocal(p);
            return Math.Abs(l.x) <= half.x && Math.Abs(l.y) <= half.y;
        }

        public bool Overlaps(Shape other)
        {
            if (circle && other.circle)
            {
                var r = radius + other.radius;
                return (center - other.center).sqrMagnitude <= r * r;
            }
            if (circle) return other.Overlaps(this);
            if (other.circle)
            {
                var l = ToLocal(other.center);
                var closest = new Vector2(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y));
                return (l - closest).sqrMagnitude <= other.radius * other.radius;
            }
            // Two rectangles: separating axis test on the four edge normals.
            var d = other.center - center;
            foreach (var n in new[] { axisX, axisY, other.axisX, other.axisY })
            {
                var ra = half.x * Math.Abs(Vector2.Dot(axisX, n)) + half.y * Math.Abs(Vector2.Dot(axisY, n));
                var rb = other.half.x * Math.Abs(Vector2.Dot(other.axisX, n)) + other.half.y * Math.Abs(Vector2.Dot(other.axisY, n));
                if (Math.Abs(Vector2.Dot(d, n)) > ra + rb) return false;
            }
            return true;
        }

        // Where a ray (unit direction) enters the shape; 0 when it starts inside.
        public bool Ray(Vector2 origin, Vector2 dir, out float t)
        {
            t = 0f;
            if (Contains(origin)) return true;
            if (circle)
            {
                var m = origin - center;
                var b = Vector2.Dot(m, dir);
                var c = m.sqrMagnitude - radius * radius;
                if (b > 0f) return false;
                var disc = b * b - c;
                if (disc < 0f) return false;
                t = -b - (float)Math.Sqrt(disc);
                if (t < 0f) t = 0f;
                return true;
            }
            var lo = ToLocal(origin);
            var ld = new Vector2(Vector2.Dot(dir, axisX), Vector2.Dot(dir, axisY));
            var tMin = float.NegativeInfinity;
            var tMax = float.PositiveInfinity;
            for (var i = 0; i < 2; i++)
            {
                var o = i == 0 ? lo.x : lo.y;
                var v = i == 0 ? ld.x : ld.y;
                var h = i == 0 ? half.x : half.y;
                if (Math.Abs(v) < 1e-9f)
                {
                    if (Math.Abs(o) > h) return false;
                    continue;
                }
                var enter = (v > 0f ? -h - o : h - o) / v;
                var exit = (v > 0f ? h - o : -h - o) / v;
                if (enter > tMin) tMin = enter;
                if (exit < tMax) tMax = exit;
            }
            if (tMin > tMax || tMax < 0f || tMin < 0f) return false;
            t = tMin;
            return true;
        }
    }
}
