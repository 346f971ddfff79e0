/*
 * Holds the current aim path and bubble colour, and hands both to a NormalAimLine every frame.
 * Callers set the path with SetWorldSpacePoints or Clear, and the colour with SetColorMask. Update
 * looks the colour up in a dictionary built lazily from the serialized pairs, then copies speed,
 * colour and points to the drawing component.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
    public class AimLine : MonoBehaviour
    {
        [SerializeField] private ColorUnityColorPair[] m_colorPairsArray;
        private Dictionary<BubbleColorMask, ColorUnityColorPair> m_colorPairsDict;

        private Dictionary<BubbleColorMask, ColorUnityColorPair> colorPairsDict
        {
            get
            {
                // Built on first access. A colour mask that appears twice in the array makes Add
                // throw.
                if (this.m_colorPairsDict == null)
                {
                    this.m_colorPairsDict = new Dictionary<BubbleColorMask, ColorUnityColorPair>();

                    foreach (var pair in m_colorPairsArray)
                    {
                        this.m_colorPairsDict.Add(pair.m_colorMask, pair);
                    }
                }

                return this.m_colorPairsDict;
            }
        }

        public float normalAimLineSpeed = 3f;
        public NormalAimLine normalAimLine;

        private bool m_isNormal;
        public virtual bool isNormal
        {
            get { return this.m_isNormal; }
            set { this.m_isNormal = value; }
        }

        protected Vector3[] points;
        protected BubbleColorMask currentBubbleColorMask;

        public virtual void SetColorMask(BubbleColorMask targetColor)
        {
            this.currentBubbleColorMask = targetColor;
        }

        protected virtual void Awake()
        {
            points = new Vector3[0];
        }

        protected virtual void Update()
        {
            // Update does nothing at all while there is no main camera.
            if (!Camera.main)
            {
                return;
            }

            normalAimLine.circleSpeed = normalAimLineSpeed;

            // The indexer throws if the current mask has no pair in the serialized array.
            var pair = colorPairsDict[currentBubbleColorMask];
            normalAimLine.color = pair.m_unityColor;
            normalAimLine.points = points;
        }

        public virtual void SetWorldSpacePoints(Vector2[] points)
        {
            var listOfPoints = new List<Vector3>();

            foreach (var point in points)
            {
                // The conversion sets z to 0.
                var addPoint = (Vector3) point;
                listOfPoints.Add(addPoint);
            }

            this.points = listOfPoints.ToArray();
        }

        public virtual void Clear()
        {
            // NormalAimLine.points treats an array of fewer than two points as no path, so this
            // clears the drawn dots.
            points = new Vector3[0];
        }
    }
}
