/*
 * Draws an aim path as a stream of pooled dots that travel from the first point toward the last.
 * Setting points rebuilds a list of segments, each with its start distance along the path, plus
 * the total length. GetPoint maps a distance to a position on those segments. Each LateUpdate,
 * while isOn is set, AddRemoveCircles keeps dots spaced by distanceBetweenCircles over the path,
 * and then MoveCircles advances every dot by circleSpeed per second. All dots share one material
 * instance, so setting color tints them all together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// One straight piece of the path. startDistance is the total length of the pieces before it.
    /// For example, points (0,0), (3,0), (3,4) give startDistance 0 and 3, with lengths 3 and 4.
    /// </summary>
    internal class LineSegment
    {
        public float startDistance;
        public float length;
        public Vector2 startPoint;
        public Vector2 endPoint;
        public Vector2 normalizedDirection;
    }

    public class NormalAimLine : MonoBehaviour
    {
        public GameObject circlePrefab;
        public Material circleMaterial;
        private Material m_circleMaterialInstance;

        private Material circleMaterialInstance
        {
            get
            {
                if (m_circleMaterialInstance == null)
                {
                    // Copied lazily from circleMaterial, so tinting the dots does not change the
                    // assigned material asset.
                    m_circleMaterialInstance = new Material(circleMaterial);
                }

                return m_circleMaterialInstance;
            }
        }

        public Color color
        {
            get
            {
                return circleMaterialInstance.color;
            }
            set
            {
                circleMaterialInstance.color = value;
            }
        }

        public float distanceBetweenCircles = 0.5f;
        public float circleSpeed = 1f;

        private bool m_isOn = true;
        public bool isOn
        {
            get { return m_isOn; }
            set
            {
                var oldValue = m_isOn;

                m_isOn = value;

                // Turning off clears the path and pools every dot at once. Turning back on draws
                // nothing until points are set again.
                if (oldValue != m_isOn && !m_isOn)
                {
                    points = null;
                    AddRemoveCircles();
                }
            }
        }

        [SerializeField] private float m_length;
        public float length
        {
            get { return m_length; }
            private set { m_length = value; }
        }

        [SerializeField] private Vector3[] m_points;
        public Vector3[] points
        {
            get { return m_points; }
            set
            {
                // Fewer than two points means no path. The caches are rebuilt only if a path
                // existed before, which leaves no segments and a length of 0.
                if (value == null || value.Length < 2)
                {
                    if (m_points != null)
                    {
                        m_points = null;
                        UpdateCaches();
                    }

                    return;
                }

                // For arrays of the same length, the path is rebuilt only when a point differs.
                if (m_points != null && m_points.Length == value.Length)
                {
                    if (!m_points.SequenceEqual(value))
                    {
                        m_points = value;
                        UpdateCaches();
                    }
                }
                else
                {
                    // The caller's array reference is stored as it is.
                    m_points = value;
                    UpdateCaches();
                }
            }
        }

        [SerializeField] private List<LineSegment> m_lineSegments;
        private List<LineSegment> lineSegments
        {
            get
            {
                if (this.m_lineSegments == null)
                {
                    this.m_lineSegments = new List<LineSegment>();
                }

                return this.m_lineSegments;
            }
        }

        [SerializeField] private List<AimLineCircle> m_aimLineCircles;
        private List<AimLineCircle> aimLineCircles
        {
            get
            {
                if (this.m_aimLineCircles == null)
                {
                    this.m_aimLineCircles = new List<AimLineCircle>();
                }

                return this.m_aimLineCircles;
            }
        }

        private AimLineCircle firstCircle
        {
            get { return this.aimLineCircles.Count > 0 ? this.aimLineCircles[0] : null; }
        }

        private AimLineCircle lastCircle
        {
            get
            {
                return this.aimLineCircles.Count > 0 ? this.aimLineCircles[this.aimLineCircles.Count - 1] : null;
            }
        }

        /// <summary>
        /// Points are taken as Vector2, so z is dropped and all lengths are measured in the xy
        /// plane. The total length equals the last segment's startDistance plus its length.
        /// </summary>
        private void UpdateCaches()
        {
            if (this.points != null)
            {
                this.lineSegments.Clear();

                var startDistance = 0f;

                for (int i = 0; i < this.points.Length - 1; i++)
                {
                    var lineSegment = new LineSegment();

                    lineSegment.startPoint = this.points[i];
                    lineSegment.endPoint = this.points[i + 1];
                    lineSegment.normalizedDirection = (lineSegment.endPoint - lineSegment.startPoint).normalized;
                    lineSegment.length = Vector2.Distance(lineSegment.startPoint, lineSegment.endPoint);
                    lineSegment.startDistance = startDistance;

                    this.lineSegments.Add(lineSegment);

                    startDistance += lineSegment.length;
                }
            }
            else
            {
                this.lineSegments.Clear();
            }

            var length = 0f;
            for (int i = 0; i < this.lineSegments.Count; i++)
            {
                length += this.lineSegments[i].length;
            }

            this.length = length;
        }

        /// <summary>
        /// Errors are only logged here, and execution continues past them.
        /// </summary>
        private Vector2 GetPoint(float distanceFromOrigin)
        {
            if (this.points == null || this.points.Length == 1)
            {
                DebugLogger.LogError("points empty");
            }

            if (distanceFromOrigin < 0)
            {
                DebugLogger.LogError("(distanceFromOrigin < 0f)");
            }

            // For the three-point example, a distance of 5 falls in the second segment (3 ≤ 5 ≤ 7)
            // and gives (3,0) + (0,1)·2 = (3,2). A distance of 8 is beyond the length of 7 and
            // extends the last segment to (3,5).
            if (distanceFromOrigin >= 0)
            {
                var index = -1;

                // If the distance is past the end, continue along the last segment
                if (distanceFromOrigin > this.length)
                {
                    index = this.lineSegments.Count - 1;
                }
                else
                {
                    // Find which segment's distance range this distance falls in
                    for (int i = 0; i < this.lineSegments.Count; i++)
                    {
                        // Both ends are inclusive, so a distance of exactly 3 matches the earlier
                        // segment first.
                        if (this.lineSegments[i].startDistance <= distanceFromOrigin &&
                            this.lineSegments[i].startDistance + this.lineSegments[i].length >= distanceFromOrigin)
                        {
                            index = i;
                            break;
                        }
                    }
                }

                return this.lineSegments[index].startPoint +
                    this.lineSegments[index].normalizedDirection *
                        (distanceFromOrigin - this.lineSegments[index].startDistance);
            }

            // if the distance is before the beginning, find out how far behind we are and continue in the direction of the first
            // segment
            return this.lineSegments[0].startPoint -
                this.lineSegments[0].normalizedDirection *
                    Mathf.Abs(distanceFromOrigin - this.lineSegments[0].startDistance);
        }

        private void LateUpdate()
        {
            if (!this.isOn)
            {
                return;
            }

            // Dots are added or removed before moving, so new dots also advance in their first
            // frame.
            this.AddRemoveCircles();
            this.MoveCircles();
        }

        private void MoveCircles()
        {
            foreach (var circle in this.aimLineCircles)
            {
                // At a circleSpeed of 1 and 60 fps, each dot moves about 0.017 units per frame.
                circle.distanceFromOrigin += this.circleSpeed * Time.deltaTime;
                var point = this.GetPoint(circle.distanceFromOrigin);

                circle.transform.position = point;
            }
        }

        private void AddRemoveCircles()
        {
            if (this.points == null || this.points.Length == 0)
            {
                foreach (var circle in this.aimLineCircles)
                {
                    PoolManager.PoolObject(circle);
                }

                this.aimLineCircles.Clear();

                return;
            }

            if (this.aimLineCircles.Count == 0)
            {
                // floor(length / spacing) + 1 dots are placed. For example, a length of 7 with
                // spacing 0.5 gives 15 dots at 0, 0.5, …, 7.
                var count = (int) (this.length / this.distanceBetweenCircles) + 1;

                for (int i = 0; i < count; i++)
                {
                    var circle = this.GetCircle();
                    circle.distanceFromOrigin = this.distanceBetweenCircles * i;
                    this.aimLineCircles.Add(circle);

                    var point = this.GetPoint(circle.distanceFromOrigin);
                    circle.transform.position = point;
                }

                return;
            }

            if (this.aimLineCircles.Count == 0)
            {
                return;
            }

            // Tops up the far end when there is room past the last dot. For example, with the last
            // dot at 5, a length of 7 and spacing 0.5, count = (int)(2 / 0.5) + 1 = 5, giving new
            // dots at 5, 5.5, 6, 6.5 and 7.
            if (this.lastCircle.distanceFromOrigin + this.distanceBetweenCircles <= this.length)
            {
                var outFrontDistance = this.lastCircle.distanceFromOrigin;

                var count = (int) ((this.length - this.lastCircle.distanceFromOrigin) / this.distanceBetweenCircles) +
                    1;

                for (int i = 0; i < count; i++)
                {
                    var circle = this.GetCircle();
                    circle.distanceFromOrigin = outFrontDistance + this.distanceBetweenCircles * i;
                    this.aimLineCircles.Add(circle);

                    var point = this.GetPoint(circle.distanceFromOrigin);
                    circle.transform.position = point;
                }
            }

            // Dots are kept in order of increasing distance, so scanning back from the end can
            // stop at the first dot still within the length.
            for (int i = this.aimLineCircles.Count - 1; i >= 0; i--)
            {
                var circle = this.aimLineCircles[i];
                if (circle.distanceFromOrigin > this.length)
                {
                    this.aimLineCircles.RemoveAt(i);
                    PoolManager.PoolObject(circle);
                }
                else
                {
                    break;
                }
            }

            // The loop runs until the first dot is less than one spacing from the origin. With no
            // dot left, the next frame lays them out anew.
            while (this.firstCircle != null && this.firstCircle.distanceFromOrigin - this.distanceBetweenCircles >= 0)
            {
                var circle = this.GetCircle();
                // For example, with the first dot at 0.6 and spacing 0.5, a dot is inserted at
                // 0.1. Then 0.1 - 0.5 < 0 ends the loop.
                circle.distanceFromOrigin = this.firstCircle.distanceFromOrigin - this.distanceBetweenCircles;
                this.aimLineCircles.Insert(0, circle);

                var point = this.GetPoint(circle.distanceFromOrigin);
                circle.transform.position = point;
            }
        }

        /// <summary>
        /// Takes a dot from the pool and gives it the shared material, a random scale in [0.45,
        /// 0.65] and a random z rotation. The caller sets its distance and position.
        /// </summary>
        private AimLineCircle GetCircle()
        {
            var circle = PoolManager.GetInstance(circlePrefab).GetComponent<AimLineCircle>();
            circle.spriteRenderer.material = circleMaterialInstance;
            circle.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.45f, 0.65f);
            circle.transform.localRotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f));

            return circle;
        }
    }
}
