// Stand-in for Unity's colliders, rigidbodies and physics queries: each physics step moves the rigidbodies on active objects
// by the forces and torques added to them since the last (plain rigid-body motion, no collisions); ray and sphere
// queries are answered from the enabled box, sphere and capsule colliders on active objects, in world space.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public Bounds bounds { get { var s = Shape(); return s == null ? new Bounds(transform.position, Vector3.zero) : s.Bounds(); } }
        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            var b = bounds;
            return Vector3.Max(b.min, Vector3.Min(b.max, position));
        }
        internal virtual PhysicsShape Shape() => null;

        // Scale the transform applies, per local axis, and the world position of a local point.
        internal Vector3 Scale => transform.lossyScale;
        internal Vector3 World(Vector3 local) => transform.position + transform.rotation * Vector3.Scale(local, Scale);
        internal static float Abs(float f) => f < 0f ? -f : f;
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override PhysicsShape Shape()
        {
            var s = Vector3.Scale(size, Scale);
            return new PhysicsShape.Box(World(center), transform.rotation, new Vector3(Abs(s.x), Abs(s.y), Abs(s.z)) * 0.5f);
        }
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override PhysicsShape Shape()
        {
            var s = Scale;
            float r = radius * Mathf.Max(Abs(s.x), Mathf.Max(Abs(s.y), Abs(s.z)));
            return new PhysicsShape.Capsule(World(center), World(center), r);
        }
    }

    public partial class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override PhysicsShape Shape()
        {
            var s = Scale;
            float along = Abs(s[direction]), across = Mathf.Max(Abs(s[(direction + 1) % 3]), Abs(s[(direction + 2) % 3]));
            float r = radius * across, half = Mathf.Max(0f, height * along * 0.5f - r);
            var axis = Vector3.zero;
            axis[direction] = 1f;
            var c = World(center);
            var dir = transform.rotation * axis;
            return new PhysicsShape.Capsule(c - dir * half, c + dir * half, r);
        }
    }

    // Wheels take no part in queries here.
    public partial class WheelCollider : Collider { }

    public partial class Joint : Component
    {
        public float breakForce { get; set; } = float.PositiveInfinity;
    }
    public partial class CharacterJoint : Joint { }

    public partial class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 centerOfMass { get; set; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        Vector3 m_force, m_torque;
        public void AddForce(Vector3 force) { m_force += force; }
        public void AddTorque(Vector3 torque) { m_torque += torque; }
        public void AddRelativeTorque(Vector3 torque) { m_torque += transform.rotation * torque; }
        public void AddForceAtPosition(Vector3 force, Vector3 position) { m_force += force; m_torque += Vector3.Cross(position - worldCenterOfMass, force); }
        public void AddExplosionForce(float force, Vector3 position, float radius, float upwardsModifier = 0f) { }
        public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rotation) { transform.rotation = rotation; }

        // One explicit step: the summed force and gravity change the velocity, the summed torque (through the inertia of the
        // body's box, a unit box without one) the angular velocity, each less its drag; the centre of mass moves and the body
        // turns about it. A kinematic body does not move.
        internal void Step(float dt)
        {
            if (!isKinematic)
            {
                velocity = (velocity + (m_force / mass + (useGravity ? Physics.gravity : Vector3.zero)) * dt) * Mathf.Clamp01(1f - drag * dt);
                var box = GetComponent<BoxCollider>();
                var s = box != null ? Vector3.Scale(box.size, transform.lossyScale) : Vector3.one;
                var inertia = new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (mass / 12f);
                var r = transform.rotation;
                var t = Quaternion.Inverse(r) * m_torque;
                angularVelocity = (angularVelocity + r * new Vector3(t.x / inertia.x, t.y / inertia.y, t.z / inertia.z) * dt) * Mathf.Clamp01(1f - angularDrag * dt);
                var com = worldCenterOfMass + velocity * dt;
                float w = angularVelocity.magnitude;
                if (w > 0f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * r;
                transform.position += com - worldCenterOfMass;
            }
            m_force = m_torque = Vector3.zero;
        }
    }

    public partial struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public partial class Collision
    {
        public Collider collider { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
        public Vector3 relativeVelocity { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // The physics step's motion, after the behaviours' FixedUpdate.
        internal static void Simulate()
        {
            foreach (var rb in Object.FindObjectsOfType<Rigidbody>()) rb.Step(Time.fixedDeltaTime);
        }

        // The shapes a query looks at: enabled colliders on active objects whose layer is in the mask (triggers too).
        static IEnumerable<(Collider, PhysicsShape)> Candidates(int layerMask)
        {
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var s = c.Shape();
                if (s != null) yield return (c, s);
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            var d = direction.normalized;
            if (d == Vector3.zero) return false;
            bool any = false;
            foreach (var (c, s) in Candidates(layerMask))
                if (s.Ray(origin, d, out float t, out Vector3 n) && t <= maxDistance && (!any || t < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { point = origin + d * t, normal = n, distance = t, collider = c };
                    any = true;
                }
            return any;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
        {
            foreach (var (_, s) in Candidates(layerMask)) if (s.Distance(position) <= radius) return true;
            return false;
        }
    }

    // A collider's shape in world space: an oriented box, or a capsule (a sphere when its two ends meet).
    internal abstract class PhysicsShape
    {
        // Entry distance along a unit direction and the outward normal there; a ray starting inside does not hit.
        public abstract bool Ray(Vector3 o, Vector3 d, out float t, out Vector3 n);
        // Distance from a point to the shape (0 inside).
        public abstract float Distance(Vector3 p);
        public abstract Bounds Bounds();

        internal sealed class Box : PhysicsShape
        {
            readonly Vector3 c, h; readonly Quaternion r, inv;
            public Box(Vector3 center, Quaternion rotation, Vector3 halfExtents) { c = center; r = rotation; inv = Quaternion.Inverse(rotation); h = halfExtents; }
            public override bool Ray(Vector3 o, Vector3 d, out float t, out Vector3 n)
            {
                t = 0f; n = Vector3.zero;
                var lo = inv * (o - c);
                var ld = inv * d;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                int axis = -1; float sign = 0f;
                for (int i = 0; i < 3; i++)
                {
                    if (Mathf.Abs(ld[i]) < 1e-9f) { if (lo[i] < -h[i] || lo[i] > h[i]) return false; continue; }
                    float t1 = (-h[i] - lo[i]) / ld[i], t2 = (h[i] - lo[i]) / ld[i];
                    float s = -1f;
                    if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
                    if (t1 > near) { near = t1; axis = i; sign = s; }
                    if (t2 < far) far = t2;
                    if (near > far) return false;
                }
                if (axis < 0 || near < 0f) return false;
                var ln = Vector3.zero;
                ln[axis] = sign;
                t = near; n = r * ln;
                return true;
            }
            public override float Distance(Vector3 p)
            {
                var l = inv * (p - c);
                var q = new Vector3(Mathf.Max(Mathf.Abs(l.x) - h.x, 0f), Mathf.Max(Mathf.Abs(l.y) - h.y, 0f), Mathf.Max(Mathf.Abs(l.z) - h.z, 0f));
                return q.magnitude;
            }
            public override Bounds Bounds()
            {
                var ax = r * new Vector3(h.x, 0f, 0f); var ay = r * new Vector3(0f, h.y, 0f); var az = r * new Vector3(0f, 0f, h.z);
                var e = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x), Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                return new Bounds(c, e * 2f);
            }
        }

        internal sealed class Capsule : PhysicsShape
        {
            readonly Vector3 a, b; readonly float rad;
            public Capsule(Vector3 end0, Vector3 end1, float radius) { a = end0; b = end1; rad = radius; }
            Vector3 Closest(Vector3 p)
            {
                var ab = b - a; float len2 = ab.sqrMagnitude;
                return len2 < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
            }
            public override float Distance(Vector3 p) => Mathf.Max(0f, (p - Closest(p)).magnitude - rad);
            public override Bounds Bounds()
            {
                var bb = new Bounds(a, Vector3.one * rad * 2f);
                bb.Encapsulate(new Bounds(b, Vector3.one * rad * 2f));
                return bb;
            }
            static bool Sphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
            {
                var m = o - c;
                float bq = Vector3.Dot(m, d), cq = m.sqrMagnitude - r * r, disc = bq * bq - cq;
                t = disc < 0f ? 0f : -bq - Mathf.Sqrt(disc);
                return disc >= 0f && t >= 0f;
            }
            public override bool Ray(Vector3 o, Vector3 d, out float t, out Vector3 n)
            {
                n = Vector3.zero; t = 0f;
                if (Distance(o) <= 0f) return false;
                float best = float.PositiveInfinity;
                if (Sphere(o, d, a, rad, out float ta)) best = ta;
                if (Sphere(o, d, b, rad, out float tb) && tb < best) best = tb;
                // The cylinder between the two end centres.
                var ab = b - a; float len = ab.magnitude;
                if (len > 1e-6f)
                {
                    var axis = ab / len;
                    var m = o - a;
                    var dp = d - axis * Vector3.Dot(d, axis);
                    var mp = m - axis * Vector3.Dot(m, axis);
                    float qa = dp.sqrMagnitude, qb = Vector3.Dot(mp, dp), qc = mp.sqrMagnitude - rad * rad, disc = qb * qb - qa * qc;
                    if (qa > 1e-12f && disc >= 0f)
                    {
                        float tc = (-qb - Mathf.Sqrt(disc)) / qa;
                        float along = Vector3.Dot(m + d * tc, axis);
                        if (tc >= 0f && along >= 0f && along <= len && tc < best) best = tc;
                    }
                }
                if (float.IsPositiveInfinity(best)) return false;
                t = best;
                var p = o + d * t;
                n = (p - Closest(p)).normalized;
                return true;
            }
        }
    }
}
