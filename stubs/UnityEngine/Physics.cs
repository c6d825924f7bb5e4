// Stand-in for the Unity engine: a plain box physics. Every collider is an axis-aligned box in world
// space (rotation ignored); moves are made one axis at a time and stop at solid faces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Rigidbody attachedRigidbody => GetComponent<Rigidbody>();

        internal bool Active => enabled && !destroyed && gameObject.live && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                // The box is scaled but never rotated, so a turned object keeps an axis-aligned
                // box of its local size, unlike Unity, whose bounds enclose the rotated collider.
                return new Bounds(transform.position + Vector3.Scale(center, s), Vector3.Scale(size, s));
            }
        }
    }

    public class CharacterController : Collider
    {
        public float height = 2f;
        public float radius = 0.5f;
        public Vector3 center;

        /// <summary>True when the last Move was stopped going down.</summary>
        public bool isGrounded { get; private set; }

        /// <summary>
        /// The capsule is stood in for by an upright box, and the transform's scale is ignored.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.position + center, new Vector3(radius * 2f, height, radius * 2f));

        /// <summary>
        /// Returns nothing and slides one axis at a time with no slope or step handling, where
        /// Unity's Move returns CollisionFlags and sweeps the capsule along the whole motion.
        /// </summary>
        public void Move(Vector3 motion)
        {
            if (!enabled)
                return;
            isGrounded = false;
            for (int axis = 0; axis < 3; axis++)
            {
                Vector3 p = transform.position;
                p[axis] += Physics.Sweep(this, axis, motion[axis], out Collider hit);
                transform.position = p;
                if (axis == 1 && hit != null && motion.y < 0f)
                    isGrounded = true;
            }
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        /// <summary>
        /// Stored only: Simulate never turns the body by it, unlike Unity.
        /// </summary>
        public Vector3 angularVelocity;
        public bool useGravity = true;
        public bool isKinematic;
        public float drag;
        public float mass = 1f;
        public RigidbodyConstraints constraints;
        [NonSerialized] internal List<Collider> touching = new List<Collider>();

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
            velocity += force * ((mode == ForceMode.Impulse ? 1f : Time.fixedDeltaTime) / mass);

        public void MoveRotation(Quaternion rot) => rotation = rot;
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public class Collision
    {
        internal Collision(Collider collider, Vector3 relativeVelocity, Vector3 point)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            contacts = new[] { new ContactPoint { point = point } };
        }

        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Vector3 relativeVelocity { get; }
        public ContactPoint[] contacts { get; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        /// <summary>
        /// Reads the collider's transform, so the default hit of a missed Raycast throws here;
        /// Unity gives the attached Rigidbody's transform, or null.
        /// </summary>
        public Transform transform => collider.transform;
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        const float Epsilon = 1e-4f;
        const float Gravity = -9.81f;
        const float Friction = 0.6f;

        static List<(Collider trigger, Collider other)> pairs = new List<(Collider, Collider)>();

        internal static void Reset() => pairs.Clear();

        static IEnumerable<Collider> Colliders() =>
            World.objects.SelectMany(g => g.components.OfType<Collider>()).Where(c => c.Active).ToList();

        static bool OverlapOn(Bounds a, Bounds b, int axis) =>
            a.min[axis] < b.max[axis] - Epsilon && a.max[axis] > b.min[axis] + Epsilon;

        static bool Overlap(Bounds a, Bounds b) => OverlapOn(a, b, 0) && OverlapOn(a, b, 1) && OverlapOn(a, b, 2);

        // How far the collider can go along one axis before a solid face stops it; a collider it
        // already overlaps does not stop it.
        internal static float Sweep(Collider self, int axis, float delta, out Collider hit)
        {
            hit = null;
            if (delta == 0f)
                return 0f;
            Bounds box = self.bounds;
            foreach (Collider c in Colliders())
            {
                if (c.isTrigger || c.gameObject == self.gameObject)
                    continue;
                Bounds b = c.bounds;
                if (!OverlapOn(box, b, (axis + 1) % 3) || !OverlapOn(box, b, (axis + 2) % 3) || OverlapOn(box, b, axis))
                    continue;
                float gap = delta > 0f ? b.min[axis] - box.max[axis] : b.max[axis] - box.min[axis];
                if (delta > 0f ? gap >= -Epsilon && gap < delta : gap <= Epsilon && gap > delta)
                {
                    delta = delta > 0f ? Mathf.Max(gap, 0f) : Mathf.Min(gap, 0f);
                    hit = c;
                }
            }
            return delta;
        }

        internal static void Simulate(float dt)
        {
            foreach (Rigidbody rb in World.objects.SelectMany(g => g.components.OfType<Rigidbody>()).ToList())
            {
                if (rb.isKinematic || !rb.gameObject.activeInHierarchy)
                {
                    rb.touching.Clear();
                    continue;
                }
                Vector3 v = rb.velocity;
                if (rb.useGravity)
                    v.y += Gravity * dt;
                v /= 1f + rb.drag * dt;
                for (int axis = 0; axis < 3; axis++)
                    if ((rb.constraints & (RigidbodyConstraints)(2 << axis)) != 0)
                        v[axis] = 0f;
                Vector3 impact = v;
                Collider col = rb.GetComponent<Collider>();
                var now = new List<Collider>();
                bool resting = false;
                for (int axis = 0; axis < 3; axis++)
                {
                    Collider hit = null;
                    Vector3 p = rb.transform.position;
                    p[axis] += col != null && col.Active ? Sweep(col, axis, v[axis] * dt, out hit) : v[axis] * dt;
                    rb.transform.position = p;
                    if (hit == null)
                        continue;
                    resting |= axis == 1 && v.y < 0f;
                    v[axis] = 0f;
                    if (!now.Contains(hit))
                        now.Add(hit);
                }
                // A body resting on a face loses horizontal speed to the contact's friction, down to zero.
                float speed = new Vector3(v.x, 0f, v.z).magnitude;
                if (resting && speed > 0f)
                {
                    float scale = Mathf.Max(speed + Friction * Gravity * dt, 0f) / speed;
                    v.x *= scale;
                    v.z *= scale;
                }
                rb.velocity = v;
                // Only OnCollisionEnter is sent, on first contact; Unity also sends
                // OnCollisionStay and OnCollisionExit, and here bodies never bounce and friction
                // ignores materials.
                foreach (Collider other in now.Where(o => !rb.touching.Contains(o)))
                {
                    Vector3 relative = impact - (other.attachedRigidbody != null ? other.attachedRigidbody.velocity : Vector3.zero);
                    Vector3 point = other.bounds.ClosestPoint(col.bounds.center);
                    Send(col.gameObject, "OnCollisionEnter", new Collision(other, relative, point));
                    Send(other.gameObject, "OnCollisionEnter", new Collision(col, relative, point));
                }
                rb.touching = now;
            }
            UpdateTriggers();
        }

        // As in the engine, a pair triggers only when one side has a Rigidbody or is a CharacterController.
        static void UpdateTriggers()
        {
            List<Collider> cols = Colliders().ToList();
            var now = new List<(Collider trigger, Collider other)>();
            foreach (Collider t in cols.Where(c => c.isTrigger))
                foreach (Collider c in cols)
                {
                    if (c.gameObject == t.gameObject || now.Contains((c, t)) || !(Moves(t) || Moves(c)))
                        continue;
                    if (Overlap(t.bounds, c.bounds))
                        now.Add((t, c));
                }
            List<(Collider trigger, Collider other)> before = pairs;
            pairs = now;
            // No OnTriggerStay is sent here, unlike Unity.
            foreach (var p in now.Where(p => !before.Contains(p)))
            {
                Send(p.trigger.gameObject, "OnTriggerEnter", p.other);
                Send(p.other.gameObject, "OnTriggerEnter", p.trigger);
            }
            // A pair whose collider was disabled, deactivated or destroyed is dropped without a message.
            foreach (var p in before.Where(p => !now.Contains(p) && p.trigger.Active && p.other.Active))
            {
                Send(p.trigger.gameObject, "OnTriggerExit", p.other);
                Send(p.other.gameObject, "OnTriggerExit", p.trigger);
            }
        }

        static bool Moves(Collider c) => c is CharacterController || c.attachedRigidbody != null;

        static void Send(GameObject target, string message, object arg)
        {
            foreach (MonoBehaviour mb in target.components.OfType<MonoBehaviour>().ToList())
                mb.Send(message, arg);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = Cast(origin, direction, 0f, maxDistance, layerMask).OrderBy(h => h.distance).FirstOrDefault();
            return hitInfo.collider != null;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask).ToArray();

        /// <summary>
        /// A sphere already overlapping a box gives no hit here, where Unity reports it at distance
        /// zero; grown boxes also keep square corners.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction, radius, maxDistance, layerMask).ToArray();

        // Triggers are skipped, and so is a box the ray starts inside; a sphere grows the boxes by its radius.
        static IEnumerable<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask)
        {
            Vector3 d = direction.normalized;
            foreach (Collider c in Colliders())
            {
                // Triggers are always skipped, whereas Unity's queries hit triggers by default.
                if (c.isTrigger || ((1 << c.gameObject.layer) & layerMask) == 0)
                    continue;
                Bounds b = c.bounds;
                b.extents += Vector3.one * radius;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                Vector3 normal = Vector3.zero;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    if (Mathf.Abs(d[i]) < 1e-8f)
                    {
                        miss = origin[i] < b.min[i] || origin[i] > b.max[i];
                        continue;
                    }
                    float t1 = (b.min[i] - origin[i]) / d[i], t2 = (b.max[i] - origin[i]) / d[i];
                    if (Mathf.Min(t1, t2) > enter)
                    {
                        enter = Mathf.Min(t1, t2);
                        normal = Vector3.zero;
                        normal[i] = -Math.Sign(d[i]);
                    }
                    exit = Mathf.Min(exit, Mathf.Max(t1, t2));
                }
                if (!miss && enter >= 0f && enter <= exit && enter <= maxDistance)
                    yield return new RaycastHit { collider = c, distance = enter, point = origin + d * enter, normal = normal };
            }
        }
    }
}
