// Stand-in for the game engine's physics (UnityEngine colliders, Rigidbody, Physics): a plain version
// with axis-aligned boxes, gravity, push-out from solid colliders, trigger and collision messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public bool Contains(Vector3 p) =>
            p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
        /// <summary>
        /// Every test is strict, so boxes that only share a face do not intersect here; the
        /// engine's Bounds.Intersects uses &lt;= and counts them.
        /// </summary>
        public bool Intersects(Bounds b) =>
            min.x < b.max.x && max.x > b.min.x && min.y < b.max.y && max.y > b.min.y && min.z < b.max.z && max.z > b.min.z;
    }

    /// <summary>Every collider is an axis-aligned box; rotation is ignored.</summary>
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Vector3 center = Vector3.zero;
        internal abstract Vector3 LocalSize { get; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.localScale;
                return new Bounds(transform.position + Vector3.Scale(center, s),
                    Vector3.Scale(LocalSize, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))));
            }
        }
        internal bool Live => enabled && this && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 LocalSize => size;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        /// <summary>
        /// A sphere is tested as its enclosing cube, so radius 0.5 gives a 1 by 1 by 1 box whose
        /// corners collide where the engine's round sphere would not; the capsule below is likewise
        /// a box upright along y.
        /// </summary>
        internal override Vector3 LocalSize => Vector3.one * radius * 2f;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2f;
        internal override Vector3 LocalSize => new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f);
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1f;
        public bool useGravity = true, isKinematic;
        public RigidbodyConstraints constraints;
        internal Vector3? moveTarget;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MovePosition(Vector3 p) { moveTarget = p; }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.rotation * force, mode); }
        /// <summary>
        /// This stub changes velocity at once, while the engine gathers forces and applies them at
        /// the next physics step; with Force, mass 1 and a fixed step of 0.02, a force of 50 raises
        /// velocity by 1 immediately.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            float dt = Time.fixedDeltaTime;
            velocity += mode == ForceMode.Force ? force * (dt / mass) : mode == ForceMode.Acceleration ? force * dt
                : mode == ForceMode.Impulse ? force / mass : force;
        }

        internal IEnumerable<Collider> Colliders() =>
            gameObject.GetComponentsInChildren<Collider>().Where(c => !c.isTrigger && c.attachedRigidbody == this);
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        /// <summary>
        /// A fixed deceleration of 6 per second per second on resting bodies takes the place of the
        /// engine's per-material friction.
        /// </summary>
        const float friction = 6f;
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>(), triggering = new HashSet<(Collider, Collider)>();

        internal static void Reset() { touching.Clear(); triggering.Clear(); }

        static List<Collider> All() =>
            Host.objects.ToList().SelectMany(g => g.components.OfType<Collider>()).Where(c => c.Live).ToList();

        /// <summary>One fixed step: move bodies, push them out of solid colliders, then send trigger messages.</summary>
        internal static void Simulate()
        {
            float dt = Time.fixedDeltaTime;
            List<Collider> all = All();
            var nowTouching = new HashSet<(Collider, Collider)>();
            foreach (Rigidbody rb in Host.objects.ToList().SelectMany(g => g.components.OfType<Rigidbody>()).ToList())
            {
                if (!rb || !rb.gameObject.activeInHierarchy) continue;
                if (rb.moveTarget is Vector3 target) { rb.transform.position = target; rb.moveTarget = null; }
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                RigidbodyConstraints k = rb.constraints;
                if ((k & RigidbodyConstraints.FreezePositionX) != 0) rb.velocity.x = 0;
                if ((k & RigidbodyConstraints.FreezePositionY) != 0) rb.velocity.y = 0;
                if ((k & RigidbodyConstraints.FreezePositionZ) != 0) rb.velocity.z = 0;
                rb.transform.position += rb.velocity * dt;
                foreach (Collider own in rb.Colliders())
                    foreach (Collider other in all)
                    {
                        if (other.isTrigger || other.attachedRigidbody == rb || !own.Live || !other.Live) continue;
                        Bounds a = own.bounds, b = other.bounds;
                        if (!a.Intersects(b)) continue;
                        Vector3 push = PushOut(a, b);
                        rb.transform.position += push;
                        if (push.x != 0 && push.x * rb.velocity.x < 0) rb.velocity.x = 0;
                        if (push.y != 0 && push.y * rb.velocity.y < 0) rb.velocity.y = 0;
                        if (push.z != 0 && push.z * rb.velocity.z < 0) rb.velocity.z = 0;
                        if (push.y > 0) // friction on what it rests on
                        {
                            Vector3 flat = new Vector3(rb.velocity.x, 0, rb.velocity.z);
                            flat = Vector3.MoveTowards(flat, Vector3.zero, friction * dt);
                            rb.velocity = new Vector3(flat.x, rb.velocity.y, flat.z);
                        }
                        var pair = (own, other);
                        nowTouching.Add(pair);
                        if (!touching.Contains(pair))
                        {
                            // Only entry is reported; the engine also sends OnCollisionStay and
                            // OnCollisionExit, which this stub never sends.
                            Tell(own, "OnCollisionEnter", new Collision { collider = other });
                            Tell(other, "OnCollisionEnter", new Collision { collider = own });
                        }
                    }
            }
            touching = nowTouching;

            var nowTriggering = new HashSet<(Collider, Collider)>();
            all = All();
            foreach (Collider trig in all.Where(c => c.isTrigger))
                foreach (Collider other in all)
                {
                    if (other == trig || nowTriggering.Contains((other, trig))) continue;
                    if (trig.attachedRigidbody == null && other.attachedRigidbody == null) continue;
                    if (trig.attachedRigidbody != null && trig.attachedRigidbody == other.attachedRigidbody) continue;
                    if (trig.bounds.Intersects(other.bounds)) nowTriggering.Add((trig, other));
                }
            foreach (var p in nowTriggering)
            {
                string m = triggering.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter";
                Tell(p.Item1, m, p.Item2);
                Tell(p.Item2, m, p.Item1);
            }
            foreach (var p in triggering.Where(p => !nowTriggering.Contains(p) && p.Item1.Live && p.Item2.Live))
            {
                Tell(p.Item1, "OnTriggerExit", p.Item2);
                Tell(p.Item2, "OnTriggerExit", p.Item1);
            }
            triggering = nowTriggering;
        }

        /// <summary>The message goes to the collider's object and, if elsewhere, to its rigidbody's.</summary>
        static void Tell(Collider c, string message, object arg)
        {
            if (!c.Live) return;
            Host.SendMessage(c.gameObject, message, arg);
            Rigidbody rb = c.attachedRigidbody;
            if (rb != null && rb.gameObject != c.gameObject) Host.SendMessage(rb.gameObject, message, arg);
        }

        /// <summary>The shortest move that takes box a out of box b.</summary>
        static Vector3 PushOut(Bounds a, Bounds b)
        {
            float[] d = { b.max.x - a.min.x, a.max.x - b.min.x, b.max.y - a.min.y, a.max.y - b.min.y, b.max.z - a.min.z, a.max.z - b.min.z };
            int i = Array.IndexOf(d, d.Min());
            Vector3 axis = i < 2 ? Vector3.right : i < 4 ? Vector3.up : Vector3.forward;
            return axis * (i % 2 == 0 ? d[i] : -d[i]);
        }

        /// <summary>Hits a solid collider that does not contain the origin.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity)
        {
            Vector3 dir = direction.normalized;
            foreach (Collider c in All().Where(c => !c.isTrigger))
            {
                Bounds b = c.bounds;
                if (b.Contains(origin)) continue;
                float tmin = 0f, tmax = maxDistance;
                float[] o = { origin.x, origin.y, origin.z }, v = { dir.x, dir.y, dir.z }, lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
                for (int i = 0; i < 3 && tmin <= tmax; i++)
                {
                    if (Math.Abs(v[i]) < 1e-8f) { if (o[i] < lo[i] || o[i] > hi[i]) tmin = float.MaxValue; continue; }
                    float t1 = (lo[i] - o[i]) / v[i], t2 = (hi[i] - o[i]) / v[i];
                    tmin = Math.Max(tmin, Math.Min(t1, t2));
                    tmax = Math.Min(tmax, Math.Max(t1, t2));
                }
                if (tmin <= tmax) return true;
            }
            return false;
        }
    }
}
