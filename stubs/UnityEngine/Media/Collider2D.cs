// Stand-in for UnityEngine.Collider2D, CircleCollider2D, BoxCollider2D and Collision2D (Unity engine): world-space circle and (rotated) box shapes for the Physics2D queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        static readonly List<Collider2D> s_All = new List<Collider2D>();
        static readonly HashSet<Collider2D> s_Known = new HashSet<Collider2D>(ReferenceEqualityComparer.Instance);

        public Collider2D() { Register(this); }

        static void Register(Collider2D c)
        {
            lock (s_All)
                if (s_Known.Add(c)) s_All.Add(c);
        }

        // Every live, enabled collider on an active object of a scene (not on a prefab asset), in creation order.
        internal static List<Collider2D> Active()
        {
            var result = new List<Collider2D>();
            lock (s_All)
            {
                for (int i = s_All.Count - 1; i >= 0; i--)
                {
                    if (s_All[i] == null)
                    {
                        s_Known.Remove(s_All[i]);
                        s_All.RemoveAt(i);
                    }
                }
                foreach (var c in s_All)
                    if (c.isActiveAndEnabled && !c.gameObject.m_isAsset) result.Add(c);
            }
            return result;
        }

        private void Awake() { Register(this); }
        private void OnEnable() { Register(this); }

        public bool isTrigger { get; set; }
        public bool usedByEffector { get; set; }
        public float density { get; set; } = 1f;
        public Vector2 offset { get; set; }

        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        public Bounds bounds
        {
            get
            {
                Shape s;
                if (!GetShape(out s)) return new Bounds(transform.position, Vector3.zero);
                Vector2 ext = s.Extents();
                return new Bounds(new Vector3(s.center.x, s.center.y, transform.position.z), new Vector3(ext.x * 2f, ext.y * 2f, 0f));
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            Shape s;
            return GetShape(out s) && s.Contains(point);
        }

        public bool IsTouchingLayers() { return IsTouchingLayers(Physics2D.AllLayers); }

        /// <summary>
        /// Overlap is tested geometrically at the moment of the call, against every active collider
        /// including ones with no Rigidbody2D. Unity instead reports contacts found in the last
        /// physics step, and two colliders with no Rigidbody2D on either side never touch there.
        /// </summary>
        public bool IsTouchingLayers(int layerMask)
        {
            Shape s;
            if (!isActiveAndEnabled || !GetShape(out s)) return false;
            foreach (var other in Active())
            {
                if ((object)other == this || ((1 << other.gameObject.layer) & layerMask) == 0) continue;
                Shape o;
                if (other.GetShape(out o) && s.Overlaps(o)) return true;
            }
            return false;
        }

        /// <summary>
        /// This returns a plain gap length: 0 when the shapes overlap, and positive infinity when
        /// either collider has no shape. Unity's Collider2D.Distance returns a ColliderDistance2D,
        /// whose distance goes negative on overlap.
        /// </summary>
        public float Distance(Collider2D collider)
        {
            Shape a, b;
            if (collider == null || !GetShape(out a) || !collider.GetShape(out b)) return float.PositiveInfinity;
            return a.Distance(b);
        }

        /// <summary>
        /// A collider that does not override this has no shape in this stub, so bounds,
        /// OverlapPoint, IsTouchingLayers and Distance treat it as empty; Unity gives polygon,
        /// edge, capsule and composite colliders real shapes.
        /// </summary>
        internal virtual bool GetShape(out Shape shape)
        {
            shape = default(Shape);
            return false;
        }

        internal Vector2 WorldCenter()
        {
            Vector3 p = transform.TransformPoint(new Vector3(offset.x, offset.y, 0f));
            return new Vector2(p.x, p.y);
        }

        // A circle (radius > 0, no half size) or a box (axes and half size) in world space.
        internal struct Shape
        {
            public bool circle;
            public Vector2 center;
            public float radius;
            public Vector2 axisX, axisY;
            public Vector2 half;

            public Vector2 ToLocal(Vector2 p)
            {
                Vector2 d = p - center;
                return new Vector2(Vector2.Dot(d, axisX), Vector2.Dot(d, axisY));
            }

            public Vector2 ToWorldDir(Vector2 v) { return axisX * v.x + axisY * v.y; }

            public Vector2 Extents()
            {
                if (circle) return new Vector2(radius, radius);
                return new Vector2(Math.Abs(axisX.x) * half.x + Math.Abs(axisY.x) * half.y,
                                   Math.Abs(axisX.y) * half.x + Math.Abs(axisY.y) * half.y);
            }

            public Vector2 ClosestPoint(Vector2 p)
            {
                if (circle)
                {
                    Vector2 d = p - center;
                    float m = d.magnitude;
                    return m <= radius ? p : center + d * (radius / m);
                }
                Vector2 l = ToLocal(p);
                l.x = Mathf.Clamp(l.x, -half.x, half.x);
                l.y = Mathf.Clamp(l.y, -half.y, half.y);
                return center + ToWorldDir(l);
            }

            public bool Contains(Vector2 p)
            {
                if (circle) return (p - center).sqrMagnitude <= radius * radius;
                Vector2 l = ToLocal(p);
                return Math.Abs(l.x) <= half.x && Math.Abs(l.y) <= half.y;
            }

            public bool OverlapsCircle(Vector2 c, float r)
            {
                return (ClosestPoint(c) - c).sqrMagnitude <= r * r;
            }

            public bool Overlaps(Shape o)
            {
                if (o.circle) return OverlapsCircle(o.center, o.radius);
                if (circle) return o.OverlapsCircle(center, radius);
                return Distance(o) <= 0f;
            }

            public float Distance(Shape o)
            {
                if (o.circle) return Math.Max(0f, (ClosestPoint(o.center) - o.center).magnitude - o.radius);
                if (circle) return o.Distance(this);
                // Two boxes: separating axis test, then the nearest corner distance when apart.
                foreach (var axis in new[] { axisX, axisY, o.axisX, o.axisY })
                {
                    float ra = half.x * Math.Abs(Vector2.Dot(axisX, axis)) + half.y * Math.Abs(Vector2.Dot(axisY, axis));
                    float rb = o.half.x * Math.Abs(Vector2.Dot(o.axisX, axis)) + o.half.y * Math.Abs(Vector2.Dot(o.axisY, axis));
                    if (Math.Abs(Vector2.Dot(o.center - center, axis)) > ra + rb) goto apart;
                }
                return 0f;
            apart:
                float best = float.PositiveInfinity;
                foreach (var p in o.Corners()) best = Math.Min(best, (ClosestPoint(p) - p).magnitude);
                foreach (var p in Corners()) best = Math.Min(best, (o.ClosestPoint(p) - p).magnitude);
                return best;
            }

            public Vector2[] Corners()
            {
                Vector2 x = axisX * half.x, y = axisY * half.y;
                return new[] { center - x - y, center + x - y, center + x + y, center - x + y };
            }

            // Sweeps a circle of the given radius (0: a ray) from origin along dir (unit length).
            // Returns the travelled distance to first contact, the contact normal and point.
            public bool Cast(Vector2 origin, Vector2 dir, float castRadius, float maxDistance,
                             out float distance, out Vector2 normal, out Vector2 point)
            {
                distance = 0f;
                normal = -dir;
                point = origin;
                if (circle)
                {
                    float R = radius + castRadius;
                    Vector2 m = origin - center;
                    float c = m.sqrMagnitude - R * R;
                    if (c <= 0f)
                    {
                        point = ClosestPoint(origin);
                        return true;
                    }
                    float b = Vector2.Dot(m, dir);
                    if (b > 0f) return false;
                    float disc = b * b - c;
                    if (disc < 0f) return false;
                    float t = -b - (float)Math.Sqrt(disc);
                    if (t > maxDistance) return false;
                    distance = Math.Max(0f, t);
                    Vector2 hitCenter = origin + dir * distance;
                    normal = (hitCenter - center).normalized;
                    point = center + normal * radius;
                    return true;
                }

                Vector2 o = ToLocal(origin);
                Vector2 d = new Vector2(Vector2.Dot(dir, axisX), Vector2.Dot(dir, axisY));
                Vector2 closest = new Vector2(Mathf.Clamp(o.x, -half.x, half.x), Mathf.Clamp(o.y, -half.y, half.y));
                if ((closest - o).sqrMagnitude <= castRadius * castRadius)
                {
                    point = center + ToWorldDir(closest);
                    return true;
                }

                float best = float.PositiveInfinity;
                Vector2 bestNormal = Vector2.zero;
                float tt;
                Vector2 n;
                if (SlabCast(o, d, half.x + castRadius, half.y, out tt, out n) && tt < best) { best = tt; bestNormal = n; }
                if (SlabCast(o, d, half.x, half.y + castRadius, out tt, out n) && tt < best) { best = tt; bestNormal = n; }
                if (castRadius > 0f)
                {
                    for (int sx = -1; sx <= 1; sx += 2)
                        for (int sy = -1; sy <= 1; sy += 2)
                        {
                            Vector2 corner = new Vector2(sx * half.x, sy * half.y);
                            Vector2 m = o - corner;
                            float b = Vector2.Dot(m, d);
                            float c = m.sqrMagnitude - castRadius * castRadius;
                            if (b > 0f) continue;
                            float disc = b * b - c;
                            if (disc < 0f) continue;
                            float t = -b - (float)Math.Sqrt(disc);
                            if (t >= 0f && t < best)
                            {
                                best = t;
                                bestNormal = (o + d * t - corner).normalized;
                            }
                        }
                }
                if (float.IsPositiveInfinity(best) || best > maxDistance) return false;
                distance = best;
                normal = ToWorldDir(bestNormal).normalized;
                Vector2 hit = origin + dir * distance;
                point = hit - normal * castRadius;
                return true;
            }

            static bool SlabCast(Vector2 o, Vector2 d, float hx, float hy, out float t, out Vector2 normal)
            {
                t = 0f;
                normal = Vector2.zero;
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                Vector2 nmin = Vector2.zero;
                for (int axis = 0; axis < 2; axis++)
                {
                    float oa = axis == 0 ? o.x : o.y;
                    float da = axis == 0 ? d.x : d.y;
                    float h = axis == 0 ? hx : hy;
                    if (Math.Abs(da) < 1e-12f)
                    {
                        if (oa < -h || oa > h) return false;
                        continue;
                    }
                    float t1 = (-h - oa) / da, t2 = (h - oa) / da;
                    float sign = -1f;
                    if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sign = 1f; }
                    if (t1 > tmin)
                    {
                        tmin = t1;
                        nmin = axis == 0 ? new Vector2(sign, 0f) : new Vector2(0f, sign);
                    }
                    if (t2 < tmax) tmax = t2;
                    if (tmin > tmax) return false;
                }
                if (tmax < 0f || tmin < 0f) return false;
                t = tmin;
                normal = nmin;
                return true;
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override bool GetShape(out Shape shape)
        {
            Vector3 s = transform.lossyScale;
            shape = new Shape
            {
                circle = true,
                center = WorldCenter(),
                radius = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)),
            };
            return true;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public float edgeRadius { get; set; }
        /// <summary>
        /// This is stored but has no effect here; in Unity, autoTiling lets the box follow the size
        /// of a tiled SpriteRenderer.
        /// </summary>
        public bool autoTiling { get; set; }

        internal override bool GetShape(out Shape shape)
        {
            Vector3 s = transform.lossyScale;
            Vector3 right = transform.rotation * Vector3.right;
            Vector2 ax = new Vector2(right.x, right.y);
            if (ax.sqrMagnitude < 1e-12f) ax = Vector2.right;
            ax.Normalize();
            // edgeRadius is added to each half size, giving a larger box with square corners,
            // whereas Unity rounds the box's corners by that radius.
            shape = new Shape
            {
                circle = false,
                center = WorldCenter(),
                axisX = ax,
                axisY = new Vector2(-ax.y, ax.x),
                half = new Vector2(Math.Abs(size.x * s.x) * 0.5f + edgeRadius, Math.Abs(size.y * s.y) * 0.5f + edgeRadius),
            };
            return true;
        }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public Rigidbody2D otherRigidbody { get { return otherCollider != null ? otherCollider.attachedRigidbody : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Vector2 relativeVelocity { get; internal set; }
        /// <summary>
        /// This is always true here; in Unity it tells whether the collision response is enabled,
        /// which can be switched off, for example by an effector.
        /// </summary>
        public bool enabled { get { return true; } }
    }
}
