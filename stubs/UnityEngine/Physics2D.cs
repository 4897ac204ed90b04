// Stand-in for the Unity engine: 2D physics. Axis-aligned boxes and circles (rotation ignored),
// bodies moved by forces, drag and velocity each fixed step with no collision response, enter/exit
// messages for overlapping pairs, and ray, line, circle and overlap queries, nearest first.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public class Rigidbody2D : Component
    {
        [SerializeField] float m_Mass = 1f;
        [SerializeField] float m_Drag;
        [SerializeField] bool m_IsKinematic;
        Vector2 m_Velocity;
        internal Vector2 m_Force;

        public float mass { get { return m_Mass; } set { m_Mass = value; } }
        public float drag { get { return m_Drag; } set { m_Drag = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_IsKinematic) return;
            if (mode == ForceMode2D.Impulse) m_Velocity += force / m_Mass;
            else m_Force += force;
        }

        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force)
        {
            AddForce(transform.rotation * (Vector3)relativeForce, mode);
        }

        /// <summary>
        /// Applies no gravity, unlike Unity, which also accelerates a dynamic body by
        /// Physics2D.gravity times its gravity scale; forces, impulses and drag are the only inputs
        /// here.
        /// </summary>
        internal void Step(float dt)
        {
            if (!m_IsKinematic)
            {
                m_Velocity += m_Force / m_Mass * dt;
                m_Velocity *= 1f / (1f + dt * m_Drag);
            }
            m_Force = Vector2.zero;
            if (m_Velocity.sqrMagnitude > 0f) position = position + m_Velocity * dt;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        [SerializeField] bool m_IsTrigger;
        [SerializeField] Vector2 m_Offset;

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        internal Vector2 WorldCenter
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return (Vector2)transform.position + new Vector2(m_Offset.x * s.x, m_Offset.y * s.y);
            }
        }

        /// <summary>Half extents for a box, or (radius, radius) for a circle.</summary>
        internal abstract Vector2 HalfExtents { get; }

        internal virtual bool IsCircle { get { return false; } }

        public Bounds bounds
        {
            get { Vector2 h = HalfExtents; return new Bounds(WorldCenter, new Vector3(h.x * 2f, h.y * 2f, 0f)); }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;

        public Vector2 size { get { return m_Size; } set { m_Size = value; } }

        internal override Vector2 HalfExtents
        {
            get { Vector3 s = transform.lossyScale; return new Vector2(Math.Abs(m_Size.x * s.x), Math.Abs(m_Size.y * s.y)) * 0.5f; }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override bool IsCircle { get { return true; } }

        internal override Vector2 HalfExtents
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = m_Radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
                return new Vector2(r, r);
            }
        }
    }

    /// <summary>Taken as the bounding box of its points.</summary>
    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

        internal override Vector2 HalfExtents
        {
            get
            {
                // Points become a box symmetric about the collider's centre: with x from 0 to 2
                // the half width is 2, so the box spans -2 to 2, wider than the shape Unity would
                // test.
                float w = points.Max(p => Math.Abs(p.x)), h = points.Max(p => Math.Abs(p.y));
                Vector3 s = transform.lossyScale;
                return new Vector2(Math.Abs(w * s.x), Math.Abs(h * s.y));
            }
        }
    }

    /// <summary>
    /// Carries only the other collider, unlike Unity's Collision2D, which also gives contact points
    /// and relative velocity.
    /// </summary>
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject { get { return collider.gameObject; } }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;

        class Contact
        {
            public Collider2D A, B;
            public bool Trigger;
        }

        static Dictionary<(int, int), Contact> s_Contacts = new Dictionary<(int, int), Contact>();

        internal static void Clear() { s_Contacts.Clear(); }

        static List<Collider2D> ActiveColliders(int mask = AllLayers)
        {
            var list = new List<Collider2D>();
            foreach (var go in World.SceneObjects())
            {
                if ((mask & (1 << go.layer)) == 0) continue;
                foreach (var c in go.m_Components)
                    if (c is Collider2D col && col.enabled && !col.m_Destroyed) list.Add(col);
            }
            return list;
        }

        static bool Valid(Collider2D c)
        {
            return c != null && c.enabled && c.gameObject.activeInHierarchy;
        }

        /// <summary>One fixed step: bodies move, then contacts begin and end.</summary>
        internal static void Simulate(float dt)
        {
            foreach (var rb in World.FindAll<Rigidbody2D>()) rb.Step(dt);

            // Every layer pair is tested, unlike Unity, which skips pairs turned off in the layer
            // collision matrix.
            var colliders = ActiveColliders();
            var bodies = colliders.Select(c => c.attachedRigidbody).ToArray();
            var now = new Dictionary<(int, int), Contact>();
            var began = new List<Contact>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    // Non-trigger pairs of two kinematic bodies, or of a kinematic body and a
                    // static collider, still produce collision messages here, unlike Unity, which
                    // by default sends none for them.
                    if (bodies[i] == null && bodies[j] == null) continue;
                    if (bodies[i] != null && ReferenceEquals(bodies[i], bodies[j])) continue;
                    Collider2D a = colliders[i], b = colliders[j];
                    if (!Overlaps(a, b)) continue;
                    var key = Key(a, b);
                    if (s_Contacts.TryGetValue(key, out var existing)) now[key] = existing;
                    else
                    {
                        var contact = new Contact { A = a, B = b, Trigger = a.isTrigger || b.isTrigger };
                        now[key] = contact;
                        began.Add(contact);
                    }
                }
            }
            var ended = s_Contacts.Where(p => !now.ContainsKey(p.Key)).Select(p => p.Value).ToList();
            s_Contacts = now;

            foreach (var c in began)
            {
                if (!Valid(c.A) || !Valid(c.B)) { s_Contacts.Remove(Key(c.A, c.B)); continue; }
                Dispatch(c, c.Trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D");
            }
            // No stay messages are sent for contacts that persist, unlike Unity, which sends
            // OnTriggerStay2D or OnCollisionStay2D each step.
            foreach (var c in ended) Dispatch(c, c.Trigger ? "OnTriggerExit2D" : "OnCollisionExit2D");
        }

        static (int, int) Key(Collider2D a, Collider2D b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        static void Dispatch(Contact c, string message)
        {
            SendTo(c.A, c.B, message, c.Trigger);
            SendTo(c.B, c.A, message, c.Trigger);
        }

        static void SendTo(Collider2D self, Collider2D other, string message, bool trigger)
        {
            if (self.m_Destroyed || other.m_Destroyed) return;
            object arg = trigger ? (object)other : new Collision2D { collider = other };
            self.gameObject.SendMessage(message, arg);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) body.gameObject.SendMessage(message, arg);
        }

        static bool Overlaps(Collider2D a, Collider2D b)
        {
            Vector2 ca = a.WorldCenter, cb = b.WorldCenter, ha = a.HalfExtents, hb = b.HalfExtents;
            if (a.IsCircle && b.IsCircle) return (ca - cb).sqrMagnitude < (ha.x + hb.x) * (ha.x + hb.x);
            if (a.IsCircle) return CircleBox(ca, ha.x, cb, hb);
            if (b.IsCircle) return CircleBox(cb, hb.x, ca, ha);
            return Math.Abs(ca.x - cb.x) < ha.x + hb.x && Math.Abs(ca.y - cb.y) < ha.y + hb.y;
        }

        static bool CircleBox(Vector2 c, float r, Vector2 bc, Vector2 bh)
        {
            var closest = new Vector2(Mathf.Clamp(c.x, bc.x - bh.x, bc.x + bh.x), Mathf.Clamp(c.y, bc.y - bh.y, bc.y + bh.y));
            return (closest - c).sqrMagnitude < r * r;
        }

        // ---- queries ---------------------------------------------------------------------------

        /// <summary>Sweeps a circle of radius r (0 for a ray) from origin along dir; nearest entry of the shape.</summary>
        static bool Cast(Collider2D col, Vector2 origin, Vector2 dir, float maxDistance, float r, out RaycastHit2D hit)
        {
            hit = default(RaycastHit2D);
            Vector2 c = col.WorldCenter, h = col.HalfExtents;
            if (col.IsCircle)
            {
                float R = h.x + r;
                Vector2 m = origin - c;
                if (m.sqrMagnitude < R * R)
                {
                    Vector2 n = m.sqrMagnitude > 1e-10f ? m.normalized : -dir;
                    hit = new RaycastHit2D { collider = col, point = origin, normal = n, distance = 0f };
                    return true;
                }
                float bq = Vector2.Dot(m, dir), cq = m.sqrMagnitude - R * R;
                float disc = bq * bq - cq;
                if (bq > 0f || disc < 0f) return false;
                float t = -bq - (float)Math.Sqrt(disc);
                if (t > maxDistance) return false;
                Vector2 centre = origin + dir * t, normal = (centre - c).normalized;
                hit = new RaycastHit2D { collider = col, point = centre - normal * r, normal = normal, distance = t };
                return true;
            }
            Vector2 e = h + new Vector2(r, r);
            Vector2 lo = c - e, hi = c + e;
            if (origin.x > lo.x && origin.x < hi.x && origin.y > lo.y && origin.y < hi.y)
            {
                float[] pen = { origin.x - lo.x, hi.x - origin.x, origin.y - lo.y, hi.y - origin.y };
                Vector2[] normals = { Vector2.left, Vector2.right, Vector2.down, Vector2.up };
                int k = Array.IndexOf(pen, pen.Min());
                hit = new RaycastHit2D { collider = col, point = origin, normal = normals[k], distance = 0f };
                return true;
            }
            float tmin = 0f, tmax = maxDistance;
            Vector2 nEnter = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y, d = axis == 0 ? dir.x : dir.y;
                float l = axis == 0 ? lo.x : lo.y, u = axis == 0 ? hi.x : hi.y;
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < l || o > u) return false;
                    continue;
                }
                float t1 = (l - o) / d, t2 = (u - o) / d;
                Vector2 n1 = axis == 0 ? Vector2.left : Vector2.down;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; n1 = -n1; }
                if (t1 > tmin) { tmin = t1; nEnter = n1; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax || tmax <= 1e-6f) return false;
            }
            Vector2 at = origin + dir * tmin;
            hit = new RaycastHit2D { collider = col, point = at - nEnter * r, normal = nEnter, distance = tmin };
            return true;
        }

        static List<RaycastHit2D> CastAll(Vector2 origin, Vector2 direction, float distance, float radius, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return hits;
            foreach (var col in ActiveColliders(layerMask))
                if (Cast(col, origin, dir, distance, radius, out var hit)) hits.Add(hit);
            return hits.OrderBy(x => x.distance).ToList();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return CastAll(origin, direction, distance, 0f, layerMask).ToArray();
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return CastAll(origin, direction, distance, radius, layerMask).FirstOrDefault();
        }

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
        {
            return CastAll(start, end - start, (end - start).magnitude, 0f, layerMask).FirstOrDefault();
        }

        public static int LinecastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results, int layerMask = DefaultRaycastLayers)
        {
            var hits = CastAll(start, end - start, (end - start).magnitude, 0f, layerMask);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return ActiveColliders(layerMask)
                .Where(c => Cast(c, point, Vector2.right, 0f, radius, out _))
                .OrderBy(c => (c.WorldCenter - point).sqrMagnitude).ToArray();
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            var found = OverlapCircleAll(point, radius, layerMask);
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            return OverlapCircleAll(point, 0f, layerMask).FirstOrDefault();
        }
    }
}
