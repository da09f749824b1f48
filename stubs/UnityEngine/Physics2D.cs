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

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public abstract class Collider2D : Behaviour
    {
        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private Vector2 m_Offset;

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }

        /// <summary>The Rigidbody2D on this object or its nearest parent that has one.</summary>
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

        internal Vector2 WorldCenter() { return transform.TransformPoint(m_Offset); }
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] private float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override Physics2D.Shape WorldShape()
        {
            var s = transform.lossyScale;
            return Physics2D.Shape.Circle(WorldCenter(), m_Radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)));
        }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = Vector2.one;

        public Vector2 size { get { return m_Size; } set { m_Size = value; } }

        internal override Physics2D.Shape WorldShape()
        {
            var s = transform.lossyScale;
            var rot = transform.rotation;
            var half = new Vector2(Math.Abs(m_Size.x * s.x) * 0.5f, Math.Abs(m_Size.y * s.y) * 0.5f);
            return Physics2D.Shape.Box(WorldCenter(), rot * Vector3.right, rot * Vector3.up, half);
        }
    }

    /// <summary>A 2D body. Physics2D.Step moves it by its velocity once a frame (Dynamic bodies also
    /// get gravity, forces and drag); there is no collision response.</summary>
    public sealed class Rigidbody2D : Component
    {
        [SerializeField] private RigidbodyType2D m_BodyType;
        [SerializeField] private bool m_Simulated = true;
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private float m_LinearDrag;
        [SerializeField] private float m_AngularDrag = 0.05f;
        [SerializeField] private float m_GravityScale = 1f;
        [SerializeField] private bool m_FreezeRotation;
        [SerializeField] private Vector2 m_Velocity;
        [SerializeField] private float m_AngularVelocity;
        [NonSerialized] private Vector2 force;
        [NonSerialized] private Vector2? movePosition;
        [NonSerialized] private float? moveRotation;

        public RigidbodyType2D bodyType { get { return m_BodyType; } set { m_BodyType = value; } }
        public bool isKinematic
        {
            get { return m_BodyType == RigidbodyType2D.Kinematic; }
            set { m_BodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }
        public bool simulated { get { return m_Simulated; } set { m_Simulated = value; } }
        public float mass { get { return m_Mass; } set { m_Mass = value; } }
        public float drag { get { return m_LinearDrag; } set { m_LinearDrag = value; } }
        public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }
        public float gravityScale { get { return m_GravityScale; } set { m_GravityScale = value; } }
        public bool freezeRotation { get { return m_FreezeRotation; } set { m_FreezeRotation = value; } }
        /// <summary>World units per second.</summary>
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        /// <summary>Degrees per second.</summary>
        public float angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>Degrees about z.</summary>
        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set { transform.rotation = Quaternion.Euler(0f, 0f, value); }
        }

        /// <summary>Moves the body to the position at the next physics step.</summary>
        public void MovePosition(Vector2 position) { movePosition = position; }
        /// <summary>Turns the body to the angle (degrees) at the next physics step.</summary>
        public void MoveRotation(float angle) { moveRotation = angle; }

        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) m_Velocity += force / m_Mass;
            else this.force += force;
        }

        internal void Integrate(float dt, Vector2 gravity)
        {
            if (m_BodyType == RigidbodyType2D.Static) { force = Vector2.zero; movePosition = null; moveRotation = null; return; }
            if (m_BodyType == RigidbodyType2D.Dynamic)
            {
                m_Velocity += (gravity * m_GravityScale + force / m_Mass) * dt;
                m_Velocity *= 1f / (1f + dt * m_LinearDrag);
                m_AngularVelocity *= 1f / (1f + dt * m_AngularDrag);
            }
            force = Vector2.zero;
            if (movePosition.HasValue) position = movePosition.Value;
            else if (m_Velocity != Vector2.zero) position += m_Velocity * dt;
            if (moveRotation.HasValue) rotation = moveRotation.Value;
            else if (m_AngularVelocity != 0f && !m_FreezeRotation) rotation += m_AngularVelocity * dt;
            movePosition = null;
            moveRotation = null;
        }
    }

    public struct RaycastHit2D
    {
        internal Collider2D hitCollider;
        internal Vector2 hitPoint;
        internal Vector2 hitNormal;
        internal float hitDistance;
        internal float hitFraction;

        public Collider2D collider { get { return hitCollider; } }
        public Rigidbody2D rigidbody { get { return hitCollider == null ? null : hitCollider.attachedRigidbody; } }
        public Transform transform
        {
            get
            {
                if (hitCollider == null) return null;
                var rb = hitCollider.attachedRigidbody;
                return rb != null ? rb.transform : hitCollider.transform;
            }
        }
        public Vector2 point { get { return hitPoint; } set { hitPoint = value; } }
        public Vector2 centroid { get { return hitPoint; } }
        public Vector2 normal { get { return hitNormal; } set { hitNormal = value; } }
        public float distance { get { return hitDistance; } set { hitDistance = value; } }
        public float fraction { get { return hitFraction; } set { hitFraction = value; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.hitCollider != null; }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        private static readonly Vector2 DefaultGravity = new Vector2(0f, -9.81f);
        private static HashSet<Pair> touching = new HashSet<Pair>();

        static Physics2D() { Host.Engine.Resetting += () => { touching = new HashSet<Pair>(); gravity = DefaultGravity; }; }

        public static Vector2 gravity { get; set; } = DefaultGravity;

        #region Queries

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Overlapping(Shape.Circle(point, radius), layerMask, minDepth, maxDepth).ToArray();
        }

        /// <summary>Fills results with up to results.Length colliders; returns how many.</summary>
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Fill(Overlapping(Shape.Circle(point, radius), layerMask, minDepth, maxDepth), results);
        }

        /// <summary>Colliders overlapping the axis-aligned rectangle with corners pointA and pointB.</summary>
        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Overlapping(Area(pointA, pointB), layerMask, minDepth, maxDepth).ToArray();
        }

        /// <summary>Every collider the ray crosses within distance, nearest first. A ray that starts
        /// inside a collider hits it at distance 0 with the normal facing back along the ray.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Cast(origin, direction, distance, layerMask, minDepth, maxDepth).ToArray();
        }

        private static Shape Area(Vector2 a, Vector2 b)
        {
            return Shape.Box((a + b) * 0.5f, Vector2.right, Vector2.up, new Vector2(Math.Abs(b.x - a.x), Math.Abs(b.y - a.y)) * 0.5f);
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

        private static IEnumerable<Collider2D> Overlapping(Shape shape, int layerMask, float minDepth, float maxDepth)
        {
            return Colliders(layerMask, minDepth, maxDepth).Where(c => shape.Overlaps(c.WorldShape()));
        }

        private static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            var hits = new List<RaycastHit2D>();
            if (direction.sqrMagnitude == 0f || distance < 0f) return hits;
            var dir = direction.normalized;
            foreach (var c in Colliders(layerMask, minDepth, maxDepth))
            {
                float t;
                Vector2 normal;
                if (!c.WorldShape().Ray(origin, dir, out t, out normal) || t > distance) continue;
                hits.Add(new RaycastHit2D
                {
                    hitCollider = c,
                    hitPoint = origin + dir * t,
                    hitNormal = normal,
                    hitDistance = t,
                    hitFraction = float.IsInfinity(distance) || distance == 0f ? 0f : t / distance,
                });
            }
            return hits.OrderBy(h => h.hitDistance).ToList();
        }

        /// <summary>The enabled colliders of active live objects (not those of a body that is not simulated).</summary>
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

        private static IEnumerable<Collider2D> Colliders(int layerMask, float minDepth, float maxDepth)
        {
            return AllColliders().Where(c =>
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
                var z = c.transform.position.z;
                return z >= minDepth && z <= maxDepth;
            });
        }

        #endregion

        #region Step

        private struct Pair : IEquatable<Pair>
        {
            public readonly Collider2D a;
            public readonly Collider2D b;

            public Pair(Collider2D x, Collider2D y)
            {
                if (x.GetInstanceID() < y.GetInstanceID()) { a = x; b = y; }
                else { a = y; b = x; }
            }

            public bool Equals(Pair other) { return ReferenceEquals(a, other.a) && ReferenceEquals(b, other.b); }
            public override bool Equals(object obj) { return obj is Pair p && Equals(p); }
            public override int GetHashCode() { return a.GetInstanceID() * 397 ^ b.GetInstanceID(); }
        }

        /// <summary>Called by the engine loop once a frame: moves the rigidbodies, then sends
        /// OnTriggerEnter2D when a pair (at least one a trigger; not on the same object or body)
        /// starts overlapping, OnTriggerStay2D while it overlaps, OnTriggerExit2D when it stops
        /// or one of its colliders goes away (disabled, inactive or destroyed).</summary>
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

        /// <summary>Calls the message on the MonoBehaviours of the collider's object and of its body's object.</summary>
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

        #endregion

        #region Geometry

        /// <summary>A world shape: a circle, or a rectangle with unit axes and half extents.</summary>
        internal struct Shape
        {
            private bool circle;
            private Vector2 center;
            private float radius;
            private Vector2 axisX;
            private Vector2 axisY;
            private Vector2 half;

            public static Shape Circle(Vector2 center, float radius)
            {
                return new Shape { circle = true, center = center, radius = Math.Abs(radius) };
            }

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

            /// <summary>Where a ray (unit direction) enters the shape; 0 when it starts inside.</summary>
            public bool Ray(Vector2 origin, Vector2 dir, out float t, out Vector2 normal)
            {
                t = 0f;
                normal = -dir;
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
                    var n = origin + dir * t - center;
                    normal = n.sqrMagnitude > 0f ? n.normalized : -dir;
                    return true;
                }
                var lo = ToLocal(origin);
                var ld = new Vector2(Vector2.Dot(dir, axisX), Vector2.Dot(dir, axisY));
                var tMin = float.NegativeInfinity;
                var tMax = float.PositiveInfinity;
                var enterNormal = -dir;
                for (var i = 0; i < 2; i++)
                {
                    var o = i == 0 ? lo.x : lo.y;
                    var v = i == 0 ? ld.x : ld.y;
                    var h = i == 0 ? half.x : half.y;
                    var axis = i == 0 ? axisX : axisY;
                    if (Math.Abs(v) < 1e-9f)
                    {
                        if (Math.Abs(o) > h) return false;
                        continue;
                    }
                    float enter, exit;
                    Vector2 faceNormal;
                    if (v > 0f) { enter = (-h - o) / v; exit = (h - o) / v; faceNormal = -axis; }
                    else { enter = (h - o) / v; exit = (-h - o) / v; faceNormal = axis; }
                    if (enter > tMin) { tMin = enter; enterNormal = faceNormal; }
                    if (exit < tMax) tMax = exit;
                }
                if (tMin > tMax || tMax < 0f || tMin < 0f) return false;
                t = tMin;
                normal = enterNormal;
                return true;
            }
        }

        #endregion
    }
}
