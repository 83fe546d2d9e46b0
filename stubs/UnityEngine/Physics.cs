// Stand-in for the Unity engine: colliders, rigidbodies and a plain bounds-overlap physics step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Collider : Component {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        /// <summary>World axis-aligned box.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        /// <summary>The Rigidbody on this object or the nearest parent.</summary>
        public Rigidbody attachedRigidbody {
            get {
                for (var t = transform; t != null; t = t.parentT) {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }
    }

    public class BoxCollider : Collider {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        /// <summary>The axis-aligned box around the transformed (scaled, rotated) box.</summary>
        public override Bounds bounds {
            get {
                Vector3 lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
                for (int i = 0; i < 8; i++) {
                    var corner = m_Center + Vector3.Scale(m_Size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    var p = transform.TransformPoint(corner);
                    lo = Vector3.Min(lo, p);
                    hi = Vector3.Max(hi, p);
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }
    }

    public class SphereCollider : Collider {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        /// <summary>The box around the sphere, its radius scaled by the largest lossy scale.</summary>
        public override Bounds bounds {
            get {
                var s = transform.lossyScale;
                float r = m_Radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
                return new Bounds(transform.TransformPoint(m_Center), Vector3.one * (2 * r));
            }
        }
    }

    public class Rigidbody : Component {
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private float m_Mass = 1f;
        public Vector3 velocity { get; set; }
        /// <summary>Radians per second around the axis.</summary>
        public Vector3 angularVelocity { get; set; }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        bool sleeping;
        public void Sleep() => sleeping = true;
        public void WakeUp() => sleeping = false;

        /// <summary>Only the linear part: the velocity changes as for AddForce, no torque.</summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(force, mode);
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
            if (m_IsKinematic) return;
            sleeping = false;
            float dt = Time.fixedDeltaTime;
            // The velocity changes at once here, whereas Unity holds the force until the next
            // physics step, so in Unity the velocity read straight after AddForce is still the old
            // value. Example: mass 2, fixedDeltaTime 0.02 and Force (10,0,0) add (0.1,0,0) here at
            // once.
            velocity += mode switch {
                ForceMode.Force => force * (dt / m_Mass),
                ForceMode.Acceleration => force * dt,
                ForceMode.Impulse => force / m_Mass,
                _ => force
            };
        }

        /// <summary>Unit inertia per unit mass; the spin is capped at Unity's default 7 rad/s.</summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) {
            if (m_IsKinematic) return;
            sleeping = false;
            float dt = Time.fixedDeltaTime;
            var w = angularVelocity + mode switch {
                ForceMode.Force => torque * (dt / m_Mass),
                ForceMode.Acceleration => torque * dt,
                ForceMode.Impulse => torque / m_Mass,
                _ => torque
            };
            angularVelocity = w.magnitude > 7f ? w.normalized * 7f : w;
        }

        /// <summary>
        /// Gravity is fixed at 9.81 straight down, and no linear or angular drag is applied. Unity
        /// reads Physics.gravity, which can be changed, and by default damps spin with an angular
        /// drag of 0.05.
        /// </summary>
        internal void Integrate(float dt) {
            if (m_IsKinematic || sleeping) return;
            if (m_UseGravity) velocity += new Vector3(0, -9.81f * dt, 0);
            transform.position += velocity * dt;
            var w = angularVelocity;
            if (w.sqrMagnitude > 0) transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * transform.rotation;
        }
    }

    public struct ContactPoint {
        public Vector3 point { get; internal set; }
    }

    /// <summary>What one side of a collision learns about the other.</summary>
    public class Collision {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider.attachedRigidbody;
        /// <summary>The other side's rigidbody object when it has one, else its collider's object.</summary>
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public ContactPoint[] contacts { get; internal set; }
    }

    public struct RaycastHit {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics {
        public const int DefaultRaycastLayers = ~(1 << 2);
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() => touching.Clear();

        static bool Usable(Collider c) => Object.Alive(c) && c.enabled && c.gameObject.activeInHierarchy && !Engine.DestroyPending(c);

        static IEnumerable<Collider> AllColliders() =>
            Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider>()).Where(Usable);

        /// <summary>Moves bodies, then sends trigger enter/exit, then collision enter, for overlaps of world bounds.</summary>
        internal static void Step(float dt) {
            foreach (var rb in Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody>()).ToList())
                if (Object.Alive(rb)) rb.Integrate(dt);
            // Overlap is tested on axis-aligned world bounds only, and solid bodies pass through
            // each other. Unity tests the real shapes, pushes solid bodies apart, and also sends
            // OnTriggerStay, OnCollisionStay and OnCollisionExit; none of these are sent here.
            // Example: a unit BoxCollider turned 45 degrees about y has bounds about 1.41 wide on
            // x and z, so it can touch here where Unity would report no contact.
            var cols = AllColliders().ToList();
            var bounds = cols.Select(c => c.bounds).ToArray();
            var bodies = cols.Select(c => c.attachedRigidbody).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            var enters = new List<(Collider, Collider)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++) {
                    Collider a = cols[i], b = cols[j];
                    if ((bodies[i] == null && bodies[j] == null) || bodies[i] == bodies[j]) continue;
                    if (!bounds[i].Intersects(bounds[j])) continue;
                    var key = Key(a, b);
                    now.Add(key);
                    if (!touching.Contains(key)) enters.Add((a, b));
                }
            var exits = touching.Where(k => !now.Contains(k) && Usable(k.Item1) && Usable(k.Item2) && (k.Item1.isTrigger || k.Item2.isTrigger)).ToList();
            touching = now;

            foreach (var (a, b) in enters)
                if (a.isTrigger || b.isTrigger) { Tell(a, "OnTriggerEnter", b); Tell(b, "OnTriggerEnter", a); }
            foreach (var (a, b) in exits) { Tell(a, "OnTriggerExit", b); Tell(b, "OnTriggerExit", a); }
            foreach (var (a, b) in enters) {
                if (a.isTrigger || b.isTrigger) continue;
                Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                if (!((ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic))) continue;
                if (!Usable(a) || !Usable(b)) continue;
                Bounds ba = a.bounds, bb = b.bounds;
                // The single contact point is the centre of the box where the two bounds overlap.
                // Example: bounds spanning x 0 to 2 and x 1 to 3 give x = 1.5. Unity reports
                // points on the touching surfaces, often more than one.
                var point = (Vector3.Max(ba.min, bb.min) + Vector3.Min(ba.max, bb.max)) * 0.5f;
                Tell(a, "OnCollisionEnter", Hit(b, point));
                Tell(b, "OnCollisionEnter", Hit(a, point));
            }
        }

        static (Collider, Collider) Key(Collider a, Collider b) => a.GetHashCode() <= b.GetHashCode() ? (a, b) : (b, a);

        static Collision Hit(Collider other, Vector3 point) =>
            new Collision { collider = other, contacts = new[] { new ContactPoint { point = point } } };

        /// <summary>To the collider's object and to its rigidbody's object if that is another one; nothing once the
        /// collider is disabled, deactivated or being destroyed.</summary>
        static void Tell(Collider self, string message, object arg) {
            if (!Usable(self)) return;
            var rb = self.attachedRigidbody;
            foreach (var mb in self.gameObject.components.OfType<MonoBehaviour>().ToList()) Send(mb, message, arg);
            if (rb != null && rb.gameObject != self.gameObject && Usable(self))
                foreach (var mb in rb.gameObject.components.OfType<MonoBehaviour>().ToList()) Send(mb, message, arg);
        }

        static void Send(MonoBehaviour mb, string message, object arg) {
            if (Object.Alive(mb) && mb.gameObject.activeInHierarchy) Engine.Send(mb, message, arg);   // disabled ones too, as in Unity
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        /// <summary>The nearest non-trigger collider on the mask whose world bounds the ray enters.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
            hitInfo = default;
            var ray = new Ray(origin, direction);
            float best = maxDistance;
            bool found = false;
            foreach (var c in AllColliders()) {
                // Triggers are always skipped here. In Unity, Raycast hits triggers by default
                // while Physics.queriesHitTriggers is true.
                if (c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                // The ray is tested against the world bounds box, not the collider's shape. A ray
                // that crosses a corner of a sphere's box counts as a hit here, though in Unity it
                // misses the sphere.
                if (c.bounds.IntersectRay(ray, out float d) && d <= best) {
                    best = d;
                    found = true;
                    hitInfo = new RaycastHit { collider = c, point = ray.GetPoint(d) };
                }
            }
            return found;
        }
    }
}
