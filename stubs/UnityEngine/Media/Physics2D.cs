// Stand-in for UnityEngine.Physics2D and RaycastHit2D (Unity engine): ray, circle and line casts and overlaps against every enabled CircleCollider2D/BoxCollider2D on an active object, by layer mask, in world space.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        Vector2 m_Centroid;
        Vector2 m_Point;
        Vector2 m_Normal;
        float m_Distance;
        float m_Fraction;
        Collider2D m_Collider;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance, float fraction, Vector2 centroid)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
            m_Fraction = fraction;
            m_Centroid = centroid;
        }

        public Vector2 centroid { get { return m_Centroid; } set { m_Centroid = value; } }
        public Vector2 point { get { return m_Point; } set { m_Point = value; } }
        public Vector2 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public float fraction { get { return m_Fraction; } set { m_Fraction = value; } }
        public Collider2D collider { get { return m_Collider; } }
        public Rigidbody2D rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.m_Collider != null; }

        public int CompareTo(RaycastHit2D other)
        {
            if (m_Collider == null) return 1;
            if (other.m_Collider == null) return -1;
            return m_Distance.CompareTo(other.m_Distance);
        }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesStartInColliders { get; set; } = true;
        [Obsolete("Physics2D.raycastsStartInColliders is deprecated. Use Physics2D.queriesStartInColliders instead.")]
        public static bool raycastsStartInColliders { get { return queriesStartInColliders; } set { queriesStartInColliders = value; } }
        public static bool raycastsHitTriggers { get { return queriesHitTriggers; } set { queriesHitTriggers = value; } }

        static readonly HashSet<long> s_IgnoredLayerPairs = new HashSet<long>();

        public static void IgnoreLayerCollision(int layer1, int layer2) { IgnoreLayerCollision(layer1, layer2, true); }

        /// <summary>
        /// Layer numbers are not range-checked here, unlike Unity, which rejects layers outside 0
        /// to 31 with an exception.
        /// </summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            long key = Math.Min(layer1, layer2) * 64L + Math.Max(layer1, layer2);
            if (ignore) s_IgnoredLayerPairs.Add(key); else s_IgnoredLayerPairs.Remove(key);
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return s_IgnoredLayerPairs.Contains(Math.Min(layer1, layer2) * 64L + Math.Max(layer1, layer2));
        }

        static IEnumerable<KeyValuePair<Collider2D, Collider2D.Shape>> Candidates(int layerMask, float minDepth, float maxDepth)
        {
            foreach (var c in Collider2D.Active())
            {
                if (((1 << c.gameObject.layer) & layerMask) == 0) continue;
                if (c.isTrigger && !queriesHitTriggers) continue;
                float z = c.transform.position.z;
                if (z < minDepth || z > maxDepth) continue;
                Collider2D.Shape s;
                if (!c.GetShape(out s)) continue;
                yield return new KeyValuePair<Collider2D, Collider2D.Shape>(c, s);
            }
        }

        static List<RaycastHit2D> CastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            var hits = new List<RaycastHit2D>();
            if (float.IsNaN(distance) || distance < 0f) distance = 0f;
            Vector2 dir = direction.sqrMagnitude > 1e-12f ? direction.normalized : Vector2.zero;
            foreach (var kv in Candidates(layerMask, minDepth, maxDepth))
            {
                Collider2D.Shape s = kv.Value;
                float d;
                Vector2 n, p;
                if (dir == Vector2.zero)
                {
                    if (!(radius > 0f ? s.OverlapsCircle(origin, radius) : s.Contains(origin))) continue;
                    if (!queriesStartInColliders) continue;
                    d = 0f;
                    n = Vector2.zero;
                    p = radius > 0f ? s.ClosestPoint(origin) : origin;
                }
                else
                {
                    if (!s.Cast(origin, dir, radius, distance, out d, out n, out p)) continue;
                    if (d <= 0f && !queriesStartInColliders) continue;
                }
                float fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : d / distance;
                hits.Add(new RaycastHit2D(kv.Key, p, n, d, fraction, origin + dir * d));
            }
            // Stable sort by distance; ties keep creation order.
            var indexed = new List<KeyValuePair<int, RaycastHit2D>>();
            for (int i = 0; i < hits.Count; i++) indexed.Add(new KeyValuePair<int, RaycastHit2D>(i, hits[i]));
            indexed.Sort((a, b) =>
            {
                int c = a.Value.distance.CompareTo(b.Value.distance);
                return c != 0 ? c : a.Key.CompareTo(b.Key);
            });
            hits.Clear();
            foreach (var kv in indexed) hits.Add(kv.Value);
            return hits;
        }

        static RaycastHit2D First(List<RaycastHit2D> hits) { return hits.Count > 0 ? hits[0] : new RaycastHit2D(); }

        static int Copy(List<RaycastHit2D> hits, RaycastHit2D[] results)
        {
            if (results == null) return 0;
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        static int Copy(List<Collider2D> cols, Collider2D[] results)
        {
            if (results == null) return 0;
            int n = Math.Min(cols.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = cols[i];
            return n;
        }

        // Raycast
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { return Raycast(origin, direction, distance, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) { return Raycast(origin, direction, distance, layerMask, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth) { return Raycast(origin, direction, distance, layerMask, minDepth, float.PositiveInfinity); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            return First(CastAll(origin, 0f, direction, distance, layerMask, minDepth, maxDepth));
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return RaycastAll(origin, direction, float.PositiveInfinity, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance) { return RaycastAll(origin, direction, distance, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask) { return RaycastAll(origin, direction, distance, layerMask, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth) { return RaycastAll(origin, direction, distance, layerMask, minDepth, float.PositiveInfinity); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            return CastAll(origin, 0f, direction, distance, layerMask, minDepth, maxDepth).ToArray();
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results) { return RaycastNonAlloc(origin, direction, results, float.PositiveInfinity, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance) { return RaycastNonAlloc(origin, direction, results, distance, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask) { return RaycastNonAlloc(origin, direction, results, distance, layerMask, float.NegativeInfinity, float.PositiveInfinity); }
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask, float minDepth, float maxDepth)
        {
            return Copy(CastAll(origin, 0f, direction, distance, layerMask, minDepth, maxDepth), results);
        }

        // Linecast
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end) { return Linecast(start, end, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask) { return Linecast(start, end, layerMask, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask, float minDepth, float maxDepth)
        {
            return First(CastAll(start, 0f, end - start, (end - start).magnitude, layerMask, minDepth, maxDepth));
        }

        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end) { return LinecastAll(start, end, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask) { return LinecastAll(start, end, layerMask, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask, float minDepth, float maxDepth)
        {
            return CastAll(start, 0f, end - start, (end - start).magnitude, layerMask, minDepth, maxDepth).ToArray();
        }

        // CircleCast
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction) { return CircleCast(origin, radius, direction, float.PositiveInfinity, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance) { return CircleCast(origin, radius, direction, distance, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask) { return CircleCast(origin, radius, direction, distance, layerMask, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask, float minDepth) { return CircleCast(origin, radius, direction, distance, layerMask, minDepth, float.PositiveInfinity); }
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            return First(CastAll(origin, Math.Max(0f, radius), direction, distance, layerMask, minDepth, maxDepth));
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction) { return CircleCastAll(origin, radius, direction, float.PositiveInfinity, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance) { return CircleCastAll(origin, radius, direction, distance, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask) { return CircleCastAll(origin, radius, direction, distance, layerMask, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            return CastAll(origin, Math.Max(0f, radius), direction, distance, layerMask, minDepth, maxDepth).ToArray();
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results) { return CircleCastNonAlloc(origin, radius, direction, results, float.PositiveInfinity, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance) { return CircleCastNonAlloc(origin, radius, direction, results, distance, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask) { return CircleCastNonAlloc(origin, radius, direction, results, distance, layerMask, float.NegativeInfinity, float.PositiveInfinity); }
        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask, float minDepth, float maxDepth)
        {
            return Copy(CastAll(origin, Math.Max(0f, radius), direction, distance, layerMask, minDepth, maxDepth), results);
        }

        // Overlaps
        static List<Collider2D> OverlapList(Func<Collider2D.Shape, bool> test, int layerMask, float minDepth, float maxDepth)
        {
            var found = new List<KeyValuePair<int, Collider2D>>();
            int i = 0;
            foreach (var kv in Candidates(layerMask, minDepth, maxDepth))
                if (test(kv.Value)) found.Add(new KeyValuePair<int, Collider2D>(i++, kv.Key));
            // Nearest to the camera (lowest z) first; ties keep creation order.
            found.Sort((a, b) =>
            {
                int c = a.Value.transform.position.z.CompareTo(b.Value.transform.position.z);
                return c != 0 ? c : a.Key.CompareTo(b.Key);
            });
            var result = new List<Collider2D>();
            foreach (var kv in found) result.Add(kv.Value);
            return result;
        }

        static Collider2D FirstOf(List<Collider2D> list) { return list.Count > 0 ? list[0] : null; }

        public static Collider2D OverlapPoint(Vector2 point) { return OverlapPoint(point, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static Collider2D OverlapPoint(Vector2 point, int layerMask) { return OverlapPoint(point, layerMask, float.NegativeInfinity, float.PositiveInfinity); }
        public static Collider2D OverlapPoint(Vector2 point, int layerMask, float minDepth) { return OverlapPoint(point, layerMask, minDepth, float.PositiveInfinity); }
        public static Collider2D OverlapPoint(Vector2 point, int layerMask, float minDepth, float maxDepth)
        {
            return FirstOf(OverlapList(s => s.Contains(point), layerMask, minDepth, maxDepth));
        }

        public static Collider2D[] OverlapPointAll(Vector2 point) { return OverlapPointAll(point, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask) { return OverlapPointAll(point, layerMask, float.NegativeInfinity, float.PositiveInfinity); }
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask, float minDepth, float maxDepth)
        {
            return OverlapList(s => s.Contains(point), layerMask, minDepth, maxDepth).ToArray();
        }

        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results) { return OverlapPointNonAlloc(point, results, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask) { return OverlapPointNonAlloc(point, results, layerMask, float.NegativeInfinity, float.PositiveInfinity); }
        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask, float minDepth, float maxDepth)
        {
            return Copy(OverlapList(s => s.Contains(point), layerMask, minDepth, maxDepth), results);
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius) { return OverlapCircle(point, radius, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) { return OverlapCircle(point, radius, layerMask, float.NegativeInfinity, float.PositiveInfinity); }
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask, float minDepth) { return OverlapCircle(point, radius, layerMask, minDepth, float.PositiveInfinity); }
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask, float minDepth, float maxDepth)
        {
            return FirstOf(OverlapList(s => s.OverlapsCircle(point, radius), layerMask, minDepth, maxDepth));
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) { return OverlapCircleAll(point, radius, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) { return OverlapCircleAll(point, radius, layerMask, float.NegativeInfinity, float.PositiveInfinity); }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask, float minDepth) { return OverlapCircleAll(point, radius, layerMask, minDepth, float.PositiveInfinity); }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask, float minDepth, float maxDepth)
        {
            return OverlapList(s => s.OverlapsCircle(point, radius), layerMask, minDepth, maxDepth).ToArray();
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results) { return OverlapCircleNonAlloc(point, radius, results, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask) { return OverlapCircleNonAlloc(point, radius, results, layerMask, float.NegativeInfinity, float.PositiveInfinity); }
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask, float minDepth, float maxDepth)
        {
            return Copy(OverlapList(s => s.OverlapsCircle(point, radius), layerMask, minDepth, maxDepth), results);
        }
    }
}
