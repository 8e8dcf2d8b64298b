// Stand-in for the Unity engine (not the engine): plain physics. Rigidbodies integrate velocity and
// forces each fixed step; colliders' world bounds are checked for overlap to send the trigger and
// collision messages; raycasts and overlap queries answer from those bounds. There is no collision
// response and no wheel simulation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        [NonSerialized] Vector3 m_force;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: m_force += force; break;
                case ForceMode.Acceleration: m_force += force * mass; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }
        /// <summary>
        /// Sets the rotation at once, whereas Unity applies MoveRotation at the next physics step.
        /// </summary>
        public void MoveRotation(Quaternion rotation) { transform.rotation = rotation; }

        internal void Integrate(float dt)
        {
            if (isKinematic) { m_force = Vector3.zero; return; }
            Vector3 v = velocity + (m_force / mass + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
            velocity = v * Mathf.Clamp01(1f - drag * dt);
            angularVelocity = angularVelocity * Mathf.Clamp01(1f - angularDrag * dt);
            m_force = Vector3.zero;
            transform.position += velocity * dt;
            float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
            if (angle > 0f) transform.rotation = Quaternion.AngleAxis(angle, angularVelocity.normalized) * transform.rotation;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        /// <summary>World bounds: the local box or sphere through the transform.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 c, e;
                LocalBox(out c, out e);
                Bounds b = new Bounds(transform.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; ++i)
                    b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }
        internal virtual void LocalBox(out Vector3 center, out Vector3 extents) { center = Vector3.zero; extents = Vector3.one * 0.5f; }
    }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override void LocalBox(out Vector3 c, out Vector3 e) { c = center; e = size * 0.5f; }
    }
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        /// <summary>
        /// For overlaps and raycasts the sphere counts as the box around it, turned with the
        /// transform, so its corners can touch things, whereas Unity tests the sphere itself.
        /// </summary>
        internal override void LocalBox(out Vector3 c, out Vector3 e) { c = center; e = Vector3.one * radius; }
    }

    [Serializable]
    public struct WheelFrictionCurve
    {
        public float stiffness { get; set; }
    }

    /// <summary>Keeps the values set on it; rpm follows the attached body's speed.</summary>
    public class WheelCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float suspensionDistance { get; set; } = 0.3f;
        public float steerAngle { get; set; }
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public WheelFrictionCurve forwardFriction { get; set; } = new WheelFrictionCurve { stiffness = 1f };
        public WheelFrictionCurve sidewaysFriction { get; set; } = new WheelFrictionCurve { stiffness = 1f };
        public float rpm
        {
            get
            {
                Rigidbody body = attachedRigidbody;
                if (body == null || radius <= 0f) return 0f;
                return Vector3.Dot(body.velocity, transform.forward) / (2f * Mathf.PI * radius) * 60f;
            }
        }
        internal override void LocalBox(out Vector3 c, out Vector3 e) { c = Vector3.zero; e = Vector3.one * radius; }
    }

    public class CharacterController : Collider
    {
        /// <summary>
        /// isGrounded is never set here, so it stays false, and Move passes through colliders,
        /// whereas Unity's Move stops and slides along them and sets isGrounded when touching
        /// ground.
        /// </summary>
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public void Move(Vector3 motion) { transform.position += motion; velocity = Time.deltaTime > 0 ? motion / Time.deltaTime : Vector3.zero; }
        /// <summary>
        /// Moves by the full speed, y part included, with no gravity, whereas Unity's SimpleMove
        /// ignores the y part and adds gravity.
        /// </summary>
        public bool SimpleMove(Vector3 speed) { Move(speed * Time.deltaTime); return isGrounded; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
        public ContactPoint[] contacts { get; internal set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        static HashSet<(Collider, Collider)> s_touching = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> LiveColliders()
        {
            return Object.FindObjectsOfType<Collider>().Where(c => c.enabled);
        }

        internal static void Reset() { s_touching.Clear(); gravity = new Vector3(0, -9.81f, 0); }

        internal static void Step(float dt)
        {
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>()) body.Integrate(dt);

            Collider[] colliders = LiveColliders().Where(c => !(c is WheelCollider)).ToArray();
            Bounds[] bounds = colliders.Select(c => c.bounds).ToArray();
            Rigidbody[] bodies = colliders.Select(c => c.attachedRigidbody).ToArray();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; ++i)
                for (int j = i + 1; j < colliders.Length; ++j)
                {
                    // Any pair with at least one body gets messages, kinematic bodies included,
                    // whereas Unity sends no collision messages between a kinematic body and a
                    // static or kinematic collider.
                    if (bodies[i] == null && bodies[j] == null) continue;
                    if (bodies[i] != null && bodies[i] == bodies[j]) continue;
                    // Only the axis-aligned world bounds are compared, so rotated or round shapes
                    // touch sooner than in Unity, which tests the real shapes.
                    if (!bounds[i].Intersects(bounds[j])) continue;
                    if (bodies[i] != null && !bodies[i].detectCollisions || bodies[j] != null && !bodies[j].detectCollisions) continue;
                    now.Add((colliders[i], colliders[j]));
                }
            foreach (var pair in now) Deliver(pair, s_touching.Contains(pair) ? "Stay" : "Enter");
            foreach (var pair in s_touching.ToArray()) if (!now.Contains(pair)) Deliver(pair, "Exit");
            s_touching = now;
        }

        static void Deliver((Collider, Collider) pair, string phase)
        {
            Collider a = pair.Item1, b = pair.Item2;
            // No message to or from a collider that is gone, disabled or on a switched-off object.
            if (!Live(a) || !Live(b)) return;
            if (a.isTrigger || b.isTrigger)
            {
                SendTo(a, "OnTrigger" + phase, b);
                SendTo(b, "OnTrigger" + phase, a);
            }
            else
            {
                Vector3 relative = (a.attachedRigidbody ? a.attachedRigidbody.velocity : Vector3.zero) - (b.attachedRigidbody ? b.attachedRigidbody.velocity : Vector3.zero);
                // The contact point is the midpoint of the two bounds centres and the normal runs
                // from centre to centre, whereas Unity reports points and normals on the touching
                // surfaces.
                Vector3 point = (a.bounds.center + b.bounds.center) * 0.5f;
                SendTo(a, "OnCollision" + phase, MakeCollision(b, a, relative, point));
                SendTo(b, "OnCollision" + phase, MakeCollision(a, b, relative, point));
            }
        }

        static bool Live(Collider c) { return c && c.enabled && c.gameObject.activeInHierarchy; }

        static Collision MakeCollision(Collider other, Collider self, Vector3 relative, Vector3 point)
        {
            ContactPoint contact = new ContactPoint { point = point, normal = (self.bounds.center - other.bounds.center).normalized, thisCollider = self, otherCollider = other };
            return new Collision { collider = other, contacts = new[] { contact } };
        }

        static void SendTo(Collider target, string message, object arg)
        {
            if (!target) return;
            Engine.Send(target.gameObject, message, arg);
            Rigidbody body = target.attachedRigidbody;
            if (body && body.gameObject != target.gameObject) Engine.Send(body.gameObject, message, arg);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, DefaultRaycastLayers);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            RaycastHit hit;
            return Raycast(new Ray(origin, direction), out hit, maxDistance, DefaultRaycastLayers);
        }
        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, Mathf.Infinity, DefaultRaycastLayers); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return RaycastAll(ray, maxDistance, DefaultRaycastLayers); }
        /// <summary>Hits on every collider whose world bounds the ray crosses, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float distance;
                if (c.bounds.Contains(ray.origin)) continue;
                // Hits are found on the world bounds and the normal is just the reversed ray
                // direction, whereas Unity hits the collider's own shape and gives its surface
                // normal.
                if (c.bounds.IntersectRay(ray, out distance) && distance <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = distance, point = ray.GetPoint(distance), normal = -ray.direction });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }
}
