// Stand-in for the Unity engine's physics, not the real engine: a plain fixed-step rigid-body world.
// Moving bodies get gravity, damping and forces, their colliders are pushed out of the solid colliders
// of other objects (spheres, rotated boxes, capsules) and OnCollisionEnter fires when a contact begins.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Impulse = 1 }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum RigidbodyInterpolation { None, Interpolate }

    public class Rigidbody : Component
    {
        float _mass = 1f;
        // Velocity changes and angular impulse gathered since the last step.
        internal Vector3 pendingVelocity, pendingAngularImpulse;
        internal float radius;

        public float mass { get => _mass; set => _mass = Mathf.Max(1e-7f, value); }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        /// <summary>
        /// Stored only: the step here never reads it, while Unity switches to continuous collision
        /// detection with it.
        /// </summary>
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        /// <summary>
        /// Stored only and ignored here; Unity smooths the rendered transform between physics steps
        /// with it.
        /// </summary>
        public RigidbodyInterpolation interpolation { get; set; }

        // ForceMode has only Impulse.
        public void AddForce(Vector3 force, ForceMode mode) => pendingVelocity += force / _mass;

        /// <summary>
        /// The mode is ignored here as in AddForce, so Unity's other force modes are not available.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode) => pendingAngularImpulse += torque;

        /// <summary>
        /// Empty in this stub, where bodies never sleep; Unity wakes a sleeping body with it.
        /// </summary>
        public void WakeUp() { }

        internal override void OnAddedInternal() => PhysicsWorld.Bodies.Add(this);
        internal override void OnDestroyedInternal() => PhysicsWorld.Remove(PhysicsWorld.Bodies, this);
    }

    /// <summary>
    /// Carries only relativeVelocity here; Unity's Collision also gives the other collider, its
    /// body, and the contact points.
    /// </summary>
    public class Collision
    {
        internal Collision(Vector3 relativeVelocity) { this.relativeVelocity = relativeVelocity; }
        public Vector3 relativeVelocity { get; }
    }

    /// <summary>
    /// Only distance is public here; Unity's RaycastHit also exposes point, normal, collider and
    /// more.
    /// </summary>
    public struct RaycastHit
    {
        public float distance { get; internal set; }
        internal Vector3 point, normal;
    }

    // A collider in world space: a segment with a radius (sphere, capsule) or an oriented box.
    internal struct Shape
    {
        public bool box;
        public Vector3 a, b, c, ax, ay, az, h;
        public float r;
        public Vector3 Axis(int i) => i == 0 ? ax : i == 1 ? ay : az;
        public float Half(int i) => i == 0 ? h.x : i == 1 ? h.y : h.z;
        public Vector3 Center => box ? c : (a + b) * 0.5f;
        public float Reach => box ? h.magnitude : (b - a).magnitude * 0.5f + r;
        public void Move(Vector3 d) { a += d; b += d; c += d; }
    }

    public class Collider : Component
    {
        internal Rigidbody body;
        internal bool live;
        internal Shape shape;

        /// <summary>
        /// Triggers are only skipped as obstacles in this stub and get no OnTriggerEnter,
        /// OnTriggerStay or OnTriggerExit messages, unlike in Unity.
        /// </summary>
        public bool isTrigger { get; set; }

        internal virtual void GetShape(out Shape s) { s = default; s.box = true; s.c = transform.position; }

        internal static Vector3 AbsScale(Transform t)
        {
            Vector3 s = t.lossyScale;
            return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!gameObject.activeInHierarchy) return false;
            GetShape(out Shape s);
            Vector3 o = ray.origin, d = ray.direction;
            if (!(s.box ? PhysicsWorld.RayBox(ref s, o, d, out float t, out Vector3 n)
                        : PhysicsWorld.RayRound(ref s, o, d, out t, out n)) || t > maxDistance) return false;
            hitInfo.distance = t;
            hitInfo.point = o + d * t;
            hitInfo.normal = n;
            return true;
        }

        internal override void OnAddedInternal() => PhysicsWorld.Colliders.Add(this);
        internal override void OnDestroyedInternal() => PhysicsWorld.Remove(PhysicsWorld.Colliders, this);
    }

    internal class BoxCollider : Collider
    {
        internal Vector3 center { get; set; }
        internal Vector3 size { get; set; } = Vector3.one;

        internal override void GetShape(out Shape s)
        {
            var t = transform;
            Quaternion q = t.rotation;
            Vector3 sc = AbsScale(t);
            s = default;
            s.box = true;
            s.c = t.TransformPoint(center);
            s.ax = q * Vector3.right; s.ay = q * Vector3.up; s.az = q * Vector3.forward;
            s.h = new Vector3(Mathf.Abs(size.x) * sc.x, Mathf.Abs(size.y) * sc.y, Mathf.Abs(size.z) * sc.z) * 0.5f;
        }
    }

    public class SphereCollider : Collider
    {
        internal Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        internal override void GetShape(out Shape s)
        {
            Vector3 sc = AbsScale(transform);
            s = default;
            s.a = s.b = transform.TransformPoint(center);
            s.r = Mathf.Abs(radius) * Mathf.Max(sc.x, Mathf.Max(sc.y, sc.z));
        }
    }

    internal class CapsuleCollider : Collider
    {
        internal Vector3 center { get; set; }
        internal float radius = 0.5f, height = 2f;

        // Along the local y axis (Unity's default direction, the only one used).
        internal override void GetShape(out Shape s)
        {
            var t = transform;
            Vector3 sc = AbsScale(t);
            s = default;
            s.r = Mathf.Abs(radius) * Mathf.Max(sc.x, sc.z);
            Vector3 c = t.TransformPoint(center), half = t.rotation * Vector3.up * Mathf.Max(0f, height * sc.y * 0.5f - s.r);
            s.a = c - half; s.b = c + half;
        }
    }

    internal static class PhysicsWorld
    {
        /// <summary>
        /// Fixed here, while Unity takes the step from Time.fixedDeltaTime, whose default is also
        /// 0.02 seconds.
        /// </summary>
        const float Step = 0.02f;
        // Contacts count from this gap; no single move goes further than MaxMove (so thin floors hold);
        // Unity's default friction and maximum angular speed.
        const float Skin = 0.001f, MaxMove = 0.01f, Friction = 0.6f, MaxAngularSpeed = 50f;
        /// <summary>
        /// Fixed here. Unity's Physics.gravity has this default but can be changed at run time.
        /// </summary>
        static readonly Vector3 Gravity = new Vector3(0f, -9.81f, 0f);

        internal static readonly List<Rigidbody> Bodies = new List<Rigidbody>();
        internal static readonly List<Collider> Colliders = new List<Collider>();
        static HashSet<long> _touching = new HashSet<long>(), _touchingNow = new HashSet<long>();
        static readonly List<Contact> _began = new List<Contact>();
        static float _accumulator;

        struct Contact { public Collider self, other; public Vector3 selfVelocity, otherVelocity; }

        internal static void Reset()
        {
            Bodies.Clear(); Colliders.Clear(); _touching.Clear(); _touchingNow.Clear(); _began.Clear();
            _accumulator = 0f;
        }

        internal static void Remove<T>(List<T> list, T item) where T : class
        {
            for (int i = list.Count - 1; i >= 0; i--)
                if (ReferenceEquals(list[i], item)) { list.RemoveAt(i); return; }
        }

        internal static void Advance(float deltaTime)
        {
            _accumulator += deltaTime;
            int max = Mathf.Max(1, Mathf.CeilToInt(Time.maximumDeltaTime / Step));
            for (int n = 0; _accumulator >= Step; n++)
            {
                if (n == max) { _accumulator = 0f; break; }
                _accumulator -= Step;
                Simulate(Step);
            }
        }

        static void Simulate(float dt)
        {
            bool moving = false;
            for (int i = Bodies.Count - 1; i >= 0; i--)
            {
                var b = Bodies[i];
                b.radius = 0f;
                if (!b.isKinematic && b.gameObject.activeInHierarchy) moving = true;
                else b.pendingVelocity = b.pendingAngularImpulse = Vector3.zero;
            }
            if (!moving) { _touching.Clear(); return; }
            // Live: a solid collider on an active object (triggers never block).
            for (int i = Colliders.Count - 1; i >= 0; i--)
            {
                var c = Colliders[i];
                c.live = !c.isTrigger && c.gameObject.activeInHierarchy;
                if (!c.live) continue;
                // Like Unity, a collider belongs to the nearest Rigidbody on its object or above it.
                c.body = null;
                var t = c.transform;
                for (int k = 0; k < Bodies.Count; k++)
                {
                    var bt = Bodies[k].transform;
                    if (t.IsChildOf(bt) && (c.body is null || bt.IsChildOf(c.body.transform))) c.body = Bodies[k];
                }
                c.GetShape(out c.shape);
                if (c.body is object) c.body.radius = Mathf.Max(c.body.radius, c.shape.Reach);
            }

            for (int i = 0; i < Bodies.Count; i++)
            {
                var b = Bodies[i];
                if (b.isKinematic || !b.gameObject.activeInHierarchy) continue;
                float r = b.radius > 0f ? b.radius : 0.5f;
                Vector3 v = b.linearVelocity + b.pendingVelocity;
                // Inertia of a solid ball as large as the body's colliders.
                Vector3 w = b.angularVelocity + b.pendingAngularImpulse / (0.4f * b.mass * r * r);
                b.pendingVelocity = b.pendingAngularImpulse = Vector3.zero;
                if (b.useGravity) v += Gravity * dt;
                v *= Mathf.Max(0f, 1f - b.linearDamping * dt);
                w *= Mathf.Max(0f, 1f - b.angularDamping * dt);
                if (w.sqrMagnitude > MaxAngularSpeed * MaxAngularSpeed) w = w.normalized * MaxAngularSpeed;

                var tr = b.transform;
                if (w.sqrMagnitude > 1e-12f)
                {
                    float speed = w.magnitude;
                    tr.rotation = (Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, w / speed) * tr.rotation).normalized;
                    for (int k = 0; k < Colliders.Count; k++)
                        if (Colliders[k].live && ReferenceEquals(Colliders[k].body, b)) Colliders[k].GetShape(out Colliders[k].shape);
                }
                Vector3 pos = tr.position;
                int moves = Mathf.Clamp(Mathf.CeilToInt(v.magnitude * dt / MaxMove), 1, 32);
                for (int m = 0; m < moves; m++)
                {
                    Vector3 move = v * (dt / moves);
                    pos += move;
                    Shift(b, move);
                    Resolve(b, ref pos, ref v);
                }
                tr.position = pos;
                b.linearVelocity = v;
                b.angularVelocity = w;
            }

            var swap = _touching; _touching = _touchingNow; _touchingNow = swap; _touchingNow.Clear();
            // Only OnCollisionEnter is sent in this stub. Unity also sends OnCollisionStay while
            // contact lasts and OnCollisionExit when it ends.
            for (int i = 0; i < _began.Count; i++)
            {
                var e = _began[i];
                Send(e.self, e.otherVelocity - e.selfVelocity);
                Send(e.other, e.selfVelocity - e.otherVelocity);
            }
            _began.Clear();
        }

        static void Send(Collider c, Vector3 relativeVelocity)
        {
            var go = c.body is null ? c.gameObject : c.body.gameObject;
            if (go != null) MonoBehaviour.SendMessageInternal(go, "OnCollisionEnter", new Collision(relativeVelocity));
        }

        static void Shift(Rigidbody b, Vector3 d)
        {
            for (int k = 0; k < Colliders.Count; k++)
                if (Colliders[k].live && ReferenceEquals(Colliders[k].body, b)) Colliders[k].shape.Move(d);
        }

        // Pushes body b out of every solid collider of other objects and cancels the velocity into them.
        static void Resolve(Rigidbody b, ref Vector3 pos, ref Vector3 v)
        {
            for (int i = 0; i < Colliders.Count; i++)
            {
                var c = Colliders[i];
                if (!c.live || !ReferenceEquals(c.body, b)) continue;
                for (int j = 0; j < Colliders.Count; j++)
                {
                    var o = Colliders[j];
                    if (!o.live || ReferenceEquals(o.body, b)) continue;
                    float reach = c.shape.Reach + o.shape.Reach + Skin;
                    if ((c.shape.Center - o.shape.Center).sqrMagnitude > reach * reach) continue;
                    if (!Penetration(ref c.shape, ref o.shape, out Vector3 n, out float depth) || depth < -Skin) continue;

                    Vector3 vo = o.body is null ? Vector3.zero : o.body.linearVelocity;
                    int ic = c.GetInstanceID(), io = o.GetInstanceID();
                    long key = ic < io ? ((long)ic << 32) | (uint)io : ((long)io << 32) | (uint)ic;
                    if (_touchingNow.Add(key) && !_touching.Contains(key))
                        _began.Add(new Contact { self = c, other = o, selfVelocity = v, otherVelocity = vo });
                    if (depth > 0f)
                    {
                        // Two moving bodies share the push; each takes its half in its own turn.
                        Vector3 push = n * (o.body is object && !o.body.isKinematic ? depth * 0.5f : depth);
                        pos += push;
                        Shift(b, push);
                    }
                    Vector3 rel = v - vo;
                    float vn = Vector3.Dot(rel, n);
                    if (vn < 0f)
                    {
                        Vector3 tangent = rel - n * vn;
                        float tm = tangent.magnitude, f = -vn * Friction;
                        v -= n * vn;
                        v -= tm <= f ? tangent : tangent * (f / tm);
                    }
                }
            }
        }

        // Depth (negative when apart) and normal pushing s out of o.
        static bool Penetration(ref Shape s, ref Shape o, out Vector3 n, out float depth)
        {
            if (!s.box && !o.box)
            {
                ClosestSegments(s.a, s.b, o.a, o.b, out Vector3 p, out Vector3 q);
                Separate(p - q, s.r + o.r, out n, out depth);
                return true;
            }
            if (!s.box) return RoundBox(ref s, ref o, out n, out depth);
            if (!o.box)
            {
                RoundBox(ref o, ref s, out n, out depth);
                n = -n;
                return true;
            }
            return BoxBox(ref s, ref o, out n, out depth);
        }

        static void Separate(Vector3 d, float radius, out Vector3 n, out float depth)
        {
            float dist = d.magnitude;
            n = dist > 1e-6f ? d / dist : Vector3.up;
            depth = radius - dist;
        }

        // Round shape s against box o, tried at the segment's ends and its point nearest the box centre
        // (capsules approximated).
        static bool RoundBox(ref Shape s, ref Shape o, out Vector3 n, out float depth)
        {
            n = Vector3.up; depth = float.MinValue;
            for (int k = 0; k < 3; k++)
            {
                Vector3 p = k == 0 ? s.a : k == 1 ? s.b : ClosestOnSegment(o.c, s.a, s.b);
                Vector3 d = p - o.c, q = o.c, inward = Vector3.up;
                float inside = float.MaxValue;
                for (int i = 0; i < 3; i++)
                {
                    Vector3 ax = o.Axis(i);
                    float h = o.Half(i), x = Vector3.Dot(d, ax);
                    q += ax * Mathf.Clamp(x, -h, h);
                    if (h - Mathf.Abs(x) < inside) { inside = h - Mathf.Abs(x); inward = x < 0f ? -ax : ax; }
                }
                Vector3 nk; float dk;
                if (inside >= 0f) { nk = inward; dk = s.r + inside; }
                else Separate(p - q, s.r, out nk, out dk);
                if (dk > depth) { depth = dk; n = nk; }
            }
            return true;
        }

        // Separating axes of two oriented boxes; false when apart by more than the skin.
        static bool BoxBox(ref Shape s, ref Shape o, out Vector3 n, out float depth)
        {
            n = Vector3.up; depth = float.MaxValue;
            Vector3 d = s.c - o.c;
            for (int k = 0; k < 15; k++)
            {
                Vector3 l = k < 3 ? s.Axis(k) : k < 6 ? o.Axis(k - 3) : Vector3.Cross(s.Axis((k - 6) / 3), o.Axis((k - 6) % 3));
                float len = l.magnitude;
                if (len < 1e-4f) continue;
                l /= len;
                float dist = Vector3.Dot(d, l), overlap = Project(ref s, l) + Project(ref o, l) - Mathf.Abs(dist);
                if (overlap < -Skin) return false;
                if (overlap < depth) { depth = overlap; n = dist < 0f ? -l : l; }
            }
            return true;
        }

        static float Project(ref Shape s, Vector3 l) =>
            s.h.x * Mathf.Abs(Vector3.Dot(s.ax, l)) + s.h.y * Mathf.Abs(Vector3.Dot(s.ay, l)) + s.h.z * Mathf.Abs(Vector3.Dot(s.az, l));

        static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float l = Vector3.Dot(ab, ab);
            return l <= 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        static void ClosestSegments(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r), s = 0f, t = 0f;
            if (a <= 1e-12f) t = e <= 1e-12f ? 0f : Mathf.Clamp01(f / e);
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-12f) s = Mathf.Clamp01(-c / a);
                else
                {
                    float b = Vector3.Dot(d1, d2), den = a * e - b * b;
                    s = den > 1e-12f ? Mathf.Clamp01((b * f - c * e) / den) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        // Ray against a sphere or capsule; a ray starting inside misses, as in Unity.
        internal static bool RayRound(ref Shape s, Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            t = float.MaxValue; n = Vector3.zero;
            if ((o - ClosestOnSegment(o, s.a, s.b)).sqrMagnitude < s.r * s.r) return false;
            RaySphere(s.a, s.r, o, d, ref t, ref n);
            RaySphere(s.b, s.r, o, d, ref t, ref n);
            Vector3 ab = s.b - s.a;
            float len = ab.magnitude;
            if (len > 1e-6f)
            {
                Vector3 u = ab / len, m = o - s.a;
                float md = Vector3.Dot(m, u), dd = Vector3.Dot(d, u);
                Vector3 mp = m - u * md, dp = d - u * dd;
                float qa = Vector3.Dot(dp, dp), qb = Vector3.Dot(mp, dp), disc = qb * qb - qa * (Vector3.Dot(mp, mp) - s.r * s.r);
                if (qa > 1e-12f && disc >= 0f)
                {
                    float tc = (-qb - Mathf.Sqrt(disc)) / qa, along = md + tc * dd;
                    if (tc >= 0f && tc < t && along >= 0f && along <= len) { t = tc; n = (mp + dp * tc) / s.r; }
                }
            }
            return t < float.MaxValue;
        }

        static void RaySphere(Vector3 c, float r, Vector3 o, Vector3 d, ref float t, ref Vector3 n)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), disc = b * b - (Vector3.Dot(m, m) - r * r);
            if (disc < 0f) return;
            float ts = -b - Mathf.Sqrt(disc);
            if (ts >= 0f && ts < t) { t = ts; n = (m + d * ts) / r; }
        }

        internal static bool RayBox(ref Shape s, Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            float tmin = float.MinValue, tmax = float.MaxValue;
            t = 0f; n = Vector3.zero;
            Vector3 m = o - s.c;
            for (int i = 0; i < 3; i++)
            {
                Vector3 ax = s.Axis(i);
                float h = s.Half(i), oi = Vector3.Dot(m, ax), di = Vector3.Dot(d, ax);
                if (Mathf.Abs(di) < 1e-9f) { if (Mathf.Abs(oi) > h) return false; continue; }
                float t1 = (-h - oi) / di, t2 = (h - oi) / di;
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
                if (t1 > tmin) { tmin = t1; n = di > 0f ? -ax : ax; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            t = tmin;
            return tmin >= 0f;
        }
    }
}
