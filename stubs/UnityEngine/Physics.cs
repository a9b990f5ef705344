// Stand-in for the Unity engine's physics, kept plain: every collider is tested as an axis-aligned
// box, bodies move by their velocity, and triggers report changes of overlap.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 min => center - size / 2f;
        public Vector3 max => center + size / 2f;
        public bool Intersects(Bounds o) =>
            min.x < o.max.x && max.x > o.min.x && min.y < o.max.y && max.y > o.min.y && min.z < o.max.z && max.z > o.min.z;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point, normal;
        public float distance;
        public Transform transform => collider ? collider.transform : null;
        public Rigidbody rigidbody => collider ? collider.attachedRigidbody : null;
    }

    public class ControllerColliderHit
    {
        public CharacterController controller;
        public Collider collider;
        public Vector3 point, moveDirection;
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public GameObject gameObject => collider.gameObject;
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        protected Vector3 AbsScale { get { var s = transform.lossyScale; return new Vector3(MathF.Abs(s.x), MathF.Abs(s.y), MathF.Abs(s.z)); } }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(AbsScale, size));
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public override Bounds bounds
        {
            get { var s = AbsScale; return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * radius * MathF.Max(s.x, MathF.Max(s.y, s.z)))); }
        }
    }

    public class CharacterController : Collider
    {
        const float StepOffset = 0.3f, Skin = 0.01f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] Vector3 m_Center;
        public float height { get { return m_Height; } set { m_Height = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public override Bounds bounds => new Bounds(transform.position + center, new Vector3(2f * radius, height, 2f * radius));

        // Moves, stands on the top of a collider beneath, then reports the colliders it overlaps.
        public void Move(Vector3 motion)
        {
            Vector3 start = transform.position, end = start + motion;
            float oldBottom = bounds.min.y, newBottom = oldBottom + motion.y;
            Collider ground = null;
            isGrounded = false;
            if (motion.y <= 0f)
            {
                var foot = new Bounds(new Vector3(end.x, 0f, end.z) + new Vector3(center.x, 0f, center.z), new Vector3(2f * radius, 1e6f, 2f * radius));
                foreach (var c in Physics.Solids(this).Where(c => c.bounds.Intersects(foot)))
                {
                    float top = c.bounds.max.y;
                    if (top <= oldBottom + StepOffset && top >= newBottom - Skin && (ground == null || top > ground.bounds.max.y))
                        ground = c;
                }
                if (ground != null)
                {
                    end.y += ground.bounds.max.y - newBottom;
                    isGrounded = true;
                }
            }
            transform.position = end;
            velocity = Time.deltaTime > 0f ? (end - start) / Time.deltaTime : Vector3.zero;
            foreach (var c in Physics.Solids(this).Where(c => c == ground || c.bounds.Intersects(bounds)).ToList())
                Host.Send(gameObject, "OnControllerColliderHit", new ControllerColliderHit
                {
                    controller = this, collider = c, moveDirection = motion.normalized,
                    point = new Vector3(Mathf.Clamp(end.x, c.bounds.min.x, c.bounds.max.x), Mathf.Clamp(bounds.center.y, c.bounds.min.y, c.bounds.max.y), Mathf.Clamp(end.z, c.bounds.min.z, c.bounds.max.z))
                });
        }
    }

    public class Rigidbody : Component
    {
        [SerializeField] float m_Mass = 1f;
        public float mass { get { return m_Mass; } set { m_Mass = value; } }
        public Vector3 velocity { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }
        /// <summary>
        /// The position is ignored, so no spin results. In Unity, a force away from the centre of
        /// mass also adds torque.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(force, mode);

        // Falls off with the distance, to nothing at the radius.
        public void AddExplosionForce(float force, Vector3 explosionPosition, float radius)
        {
            Vector3 away = position - explosionPosition;
            if (away.magnitude < radius) AddForce(away.normalized * force * (1f - away.magnitude / radius));
        }
    }

    public static class Physics
    {
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() { ignored.Clear(); touching.Clear(); }

        internal static List<Collider> Colliders() => Host.Live<Collider>().Where(c => c.enabled).ToList();
        internal static IEnumerable<Collider> Solids(Collider self) =>
            Colliders().Where(c => !c.isTrigger && c != self && !Ignored(c, self));
        static bool Ignored(Collider a, Collider b) => ignored.Contains((a, b)) || ignored.Contains((b, a));
        // Only Ignore leaves triggers out; the project setting is taken as the default, hitting them.
        static bool Hits(Collider c, int layerMask, QueryTriggerInteraction query) =>
            (layerMask & (1 << c.gameObject.layer)) != 0 && (query != QueryTriggerInteraction.Ignore || !c.isTrigger);

        public static void IgnoreCollision(Collider a, Collider b) => ignored.Add((a, b));

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction query) =>
            SphereCast(ray, 0f, out hit, maxDistance, layerMask, query);

        // A ray that starts inside a collider does not hit it; the nearest hit comes first.
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            hit = default(RaycastHit);
            float nearest = float.MaxValue;
            foreach (var c in Colliders().Where(c => Hits(c, layerMask, query)))
            {
                var b = c.bounds;
                b.size += Vector3.one * (2f * radius);
                if (Enter(ray, b, out float distance, out Vector3 normal) && distance <= maxDistance && distance < nearest)
                {
                    nearest = distance;
                    hit = new RaycastHit { collider = c, distance = distance, normal = normal, point = ray.GetPoint(distance) - normal * radius };
                }
            }
            return hit.collider != null;
        }

        static bool Enter(Ray ray, Bounds b, out float distance, out Vector3 normal)
        {
            float enter = float.MinValue, exit = float.MaxValue;
            normal = Vector3.zero;
            distance = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = Get(ray.origin, axis), d = Get(ray.direction, axis), lo = Get(b.min, axis), hi = Get(b.max, axis);
                if (MathF.Abs(d) < 1e-8f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > enter)
                {
                    enter = t1;
                    normal = Vector3.zero;
                    Set(ref normal, axis, -MathF.Sign(d));
                }
                exit = MathF.Min(exit, t2);
            }
            distance = enter;
            return enter <= exit && enter > 0f;
        }
        static float Get(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        static void Set(ref Vector3 v, int axis, float value) { if (axis == 0) v.x = value; else if (axis == 1) v.y = value; else v.z = value; }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction query) =>
            Colliders().Where(c => Hits(c, layerMask, query) && Distance(c.bounds, position) <= radius).ToArray();

        static float Distance(Bounds b, Vector3 p) =>
            Vector3.Distance(p, new Vector3(Mathf.Clamp(p.x, b.min.x, b.max.x), Mathf.Clamp(p.y, b.min.y, b.max.y), Mathf.Clamp(p.z, b.min.z, b.max.z)));

        // One physics step: bodies move, triggers hear of each change of overlap, particles fly.
        internal static void Step(float dt)
        {
            // Bodies only drift by their velocity. There is no gravity and no collision response,
            // whereas Unity applies gravity by default.
            foreach (var body in Host.Live<Rigidbody>()) body.position += body.velocity * dt;
            var colliders = Colliders();
            var now = new HashSet<(Collider, Collider)>();
            // Neither collider of a pair needs a Rigidbody, unlike Unity. OnTriggerStay is never
            // sent.
            foreach (var t in colliders.Where(c => c.isTrigger))
                foreach (var c in colliders)
                    if (c.gameObject != t.gameObject && !Ignored(t, c) && !now.Contains((c, t)) && t.bounds.Intersects(c.bounds))
                        now.Add((t, c));
            foreach (var pair in now.Where(p => !touching.Contains(p)).ToList()) Tell(pair, "OnTriggerEnter");
            foreach (var pair in touching.Where(p => !now.Contains(p) && p.Item1 && p.Item2).ToList()) Tell(pair, "OnTriggerExit");
            touching = now;
            foreach (var particles in Host.Live<ParticleSystem>()) particles.Emit(dt);
        }

        static void Tell((Collider a, Collider b) pair, string message)
        {
            Host.Send(pair.a.gameObject, message, pair.b);
            Host.Send(pair.b.gameObject, message, pair.a);
        }
    }
}
