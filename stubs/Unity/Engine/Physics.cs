// Stand-in for Unity's physics, kept plain: colliders are axis-aligned boxes in world space (a CharacterController or
// CapsuleCollider as its bounding box); Raycast and CheckSphere test them with layer masks; CharacterController.Move
// moves the transform and stops on the top of a solid box under it; a moving body's box starting or stopping to overlap a trigger sends OnTriggerEnter/Exit to both.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }

    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class Collider : Component
    {
        [NonSerialized] bool _enabled = true;
        public bool enabled { get => _enabled; set => _enabled = value; }
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.one);
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBox;
                Vector3 scale = transform.lossyScale;
                Vector3 size = Vector3.Scale(local.size, new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z)));
                Quaternion rotation = transform.rotation;
                // the box of the rotated box, so a turned object still gets a box around it
                Vector3 ex = rotation * new Vector3(size.x / 2, 0, 0), ey = rotation * new Vector3(0, size.y / 2, 0), ez = rotation * new Vector3(0, 0, size.z / 2);
                Vector3 half = new Vector3(Math.Abs(ex.x) + Math.Abs(ey.x) + Math.Abs(ez.x), Math.Abs(ex.y) + Math.Abs(ey.y) + Math.Abs(ez.y), Math.Abs(ex.z) + Math.Abs(ey.z) + Math.Abs(ez.z));
                return new Bounds(transform.TransformPoint(local.center), half * 2f);
            }
        }
        internal bool IsLive => _enabled && gameObject != null && gameObject.IsLive && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Bounds LocalBox => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Bounds LocalBox => new Bounds(center, Vector3.one * radius * 2f);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;
        /// <summary>
        /// The box is always upright along y and direction is ignored, unlike Unity, where
        /// direction 0 or 2 lays the capsule along x or z.
        /// </summary>
        internal override Bounds LocalBox => new Bounds(center, new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f));
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        internal override Bounds LocalBox => sharedMesh != null ? sharedMesh.bounds : base.LocalBox;
    }

    public class CharacterController : Collider
    {
        public float slopeLimit = 45f;
        public float stepOffset = 0.3f;
        public float skinWidth = 0.08f;
        public float radius = 0.5f;
        public float height = 2f;
        public Vector3 center;
        public Vector3 velocity { get; private set; }
        public bool isGrounded { get; private set; }
        internal override Bounds LocalBox => new Bounds(center, new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f));

        /// <summary>
        /// This stub only stops a downward move on the top of a box below, so walls and ceilings
        /// never block the move and Sides or Above never come back, unlike Unity's
        /// CharacterController, which collides on every side.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled) return CollisionFlags.None;
            Vector3 before = transform.position;
            transform.position = before + motion;
            isGrounded = false;
            if (motion.y <= 0f)
            {
                // the body stops on the top of what is under it (the colliders it stood above)
                Bounds was = bounds, now = was;
                was.center -= motion;
                float? top = UnityEngine.Object.FindObjectsOfType<Collider>()
                    .Where(c => c.IsLive && !c.isTrigger && c.gameObject != gameObject && !c.transform.IsChildOf(transform))
                    .Select(c => c.bounds)
                    .Where(b => b.max.y <= was.min.y + stepOffset && b.max.y >= now.min.y && b.min.x <= now.max.x && b.max.x >= now.min.x && b.min.z <= now.max.z && b.max.z >= now.min.z)
                    .Select(b => (float?)b.max.y).Max();
                if (top != null)
                {
                    transform.position += new Vector3(0, top.Value - now.min.y, 0);
                    isGrounded = true;
                }
            }
            float dt = Time.deltaTime > 0 ? Time.deltaTime : 1f / 60f;
            velocity = (transform.position - before) / dt;
            return isGrounded ? CollisionFlags.Below : CollisionFlags.None;
        }

        float _fallSpeed;

        /// <summary>Moves at the speed's horizontal part, falling by gravity while not grounded.</summary>
        public bool SimpleMove(Vector3 speed)
        {
            _fallSpeed = isGrounded ? 0f : _fallSpeed + Physics.gravity.y * Time.deltaTime;
            Move(new Vector3(speed.x, _fallSpeed, speed.z) * Time.deltaTime);
            return isGrounded;
        }
    }

    public class Rigidbody : Component
    {
        public bool useGravity = true;
        public bool isKinematic;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public float maxAngularVelocity = 7f;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public void AddTorque(Vector3 torque) => AddTorque(torque, ForceMode.Force);
        /// <summary>
        /// Every mode divides by mass and only Force scales by fixedDeltaTime, unlike Unity, where
        /// torque goes through the inertia tensor, Acceleration and VelocityChange ignore mass, and
        /// Acceleration is also scaled by the step.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += torque / Math.Max(mass, 0.0001f) * (mode == ForceMode.Force ? Time.fixedDeltaTime : 1f);
        public void AddForce(Vector3 force) => velocity += force / Math.Max(mass, 0.0001f) * Time.fixedDeltaTime;

        /// <summary>
        /// This stub never applies gravity or drag to velocity, though useGravity defaults to true,
        /// unlike Unity, which pulls a non-kinematic body with useGravity set by Physics.gravity
        /// each step.
        /// </summary>
        internal void Integrate(float dt)
        {
            if (isKinematic) return;
            float speed = angularVelocity.magnitude;
            if (speed > maxAngularVelocity) angularVelocity = angularVelocity / speed * maxAngularVelocity;
            angularVelocity *= Math.Max(0f, 1f - angularDrag * dt);
            if (angularVelocity.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * Mathf.Rad2Deg * dt, angularVelocity) * transform.rotation;
            transform.position += velocity * dt;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        static readonly Dictionary<Collider, HashSet<Collider>> _touching = new Dictionary<Collider, HashSet<Collider>>();

        static IEnumerable<Collider> Colliders(int layerMask) =>
            UnityEngine.Object.FindObjectsOfType<Collider>().Where(c => c.IsLive && ((1 << c.gameObject.layer) & layerMask) != 0);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            direction = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Colliders(layerMask))
            {
                // tMin starts at 0, so a ray whose origin is inside a box hits it at distance 0,
                // unlike Unity, where a raycast does not detect colliders its origin is inside.
                if (Intersect(c.bounds, origin, direction, out float distance) && distance <= best)
                {
                    best = distance;
                    found = true;
                    // The normal is always the reversed ray direction, unlike Unity, which gives
                    // the surface normal at the hit point.
                    hitInfo = new RaycastHit { collider = c, distance = distance, point = origin + direction * distance, normal = -direction };
                }
            }
            return found;
        }

        static bool Intersect(Bounds box, Vector3 origin, Vector3 direction, out float distance)
        {
            float tMin = 0f, tMax = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = direction[axis], min = box.min[axis], max = box.max[axis];
                if (Math.Abs(d) < 1e-8f)
                {
                    if (o < min || o > max) { distance = 0; return false; }
                    continue;
                }
                float t1 = (min - o) / d, t2 = (max - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) { distance = 0; return false; }
            }
            distance = tMin;
            return true;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask) =>
            Colliders(layerMask).Any(c =>
            {
                Bounds b = c.bounds;
                Vector3 closest = Vector3.Min(Vector3.Max(position, b.min), b.max);
                return (closest - position).sqrMagnitude <= radius * radius;
            });
        public static bool CheckSphere(Vector3 position, float radius) => CheckSphere(position, radius, DefaultRaycastLayers);

        /// <summary>A physics step: rigidbodies move, and bodies that start or stop overlapping a trigger are told, both sides.</summary>
        internal static void Step()
        {
            List<Collider> all = UnityEngine.Object.FindObjectsOfType<Collider>().Where(c => c.IsLive).ToList();
            // Bodies move by Time.deltaTime, not fixedDeltaTime, even though AddForce scales by
            // fixedDeltaTime.
            foreach (Rigidbody body in UnityEngine.Object.FindObjectsOfType<Rigidbody>()) body.Integrate(Time.deltaTime);
            List<Collider> triggers = all.Where(c => c.isTrigger).ToList();
            List<Collider> movers = all.Where(c => !c.isTrigger && (c is CharacterController || c.attachedRigidbody != null)).ToList();
            foreach (Collider mover in _touching.Keys.ToList())
                if (!movers.Contains(mover)) _touching.Remove(mover);
            foreach (Collider mover in movers)
            {
                if (!_touching.TryGetValue(mover, out HashSet<Collider> before)) _touching[mover] = before = new HashSet<Collider>();
                Bounds box = mover.bounds;
                var now = new HashSet<Collider>(triggers.Where(t => t.gameObject != mover.gameObject && t.bounds.Intersects(box)));
                foreach (Collider left in before.Where(t => !now.Contains(t)).ToList())
                {
                    before.Remove(left);
                    if (left != null && left.gameObject != null && !left._destroyed) Notify("OnTriggerExit", mover, left);
                }
                foreach (Collider entered in now.Where(t => !before.Contains(t)).ToList())
                {
                    before.Add(entered);
                    Notify("OnTriggerEnter", mover, entered);
                }
            }
        }

        static void Notify(string message, Collider mover, Collider trigger)
        {
            trigger.gameObject.SendMessage(message, mover);
            mover.gameObject.SendMessage(message, trigger);
        }
    }
}
