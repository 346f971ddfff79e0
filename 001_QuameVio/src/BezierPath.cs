/*
 * Stores a path made of cubic Bézier curves joined end to end, where each curve uses four control
 * points and neighbouring curves share one, so n curves need 3n+1 points. The constructor builds
 * one BezierCurve per group of four points and sums their reported lengths into m_length.
 * CalculateBezierPoint uses those lengths to turn a 0–1 fraction of the whole path into a curve
 * index and a fraction along that curve. The static helpers split a raw point array the same way
 * without building a stored path.
 */
using UnityEngine;

[System.Serializable]
public class BezierPath
{
    [SerializeField]
    [HideInInspector]
    private Vector3[] m_controlPoints;
    [SerializeField]
    [HideInInspector]
    private BezierCurve[] m_bezierCurves;
    [SerializeField]
    private float m_length;

    public BezierPath(Vector3[] p_controlPoints)
    {
        int controlPointsCount = p_controlPoints.Length;
        // An empty array is accepted; otherwise the length should be 4, 7, 10 and so on. Other
        // lengths are logged but construction goes on, e.g. 5 points give (5-1)/3 = 1 curve and
        // the fifth point is never read.
        if (controlPointsCount != 0 && controlPointsCount % 3 != 1)
        {
            DebugLogger.LogError("Invalid length of p_controlPoints. Length: " + controlPointsCount + ".");
        }

        m_controlPoints = p_controlPoints;

        // curveCount is computed from m_controlPoints, so that field must be assigned first. With
        // zero points C# integer division gives (0-1)/3 = 0, so there are no curves and the length
        // stays 0.
        m_bezierCurves = new BezierCurve[curveCount];
        m_length = 0f;
        for (int i = 0; i < curveCount; ++i)
        {
            // Curve i starts at point 3i and ends at 3i+3, which is also the first point of curve
            // i+1.
            int resultIndex = i * 3;
            m_bezierCurves[i] = new BezierCurve(m_controlPoints[resultIndex], m_controlPoints[resultIndex + 1], m_controlPoints[resultIndex + 2], m_controlPoints[resultIndex + 3]);
            m_length += m_bezierCurves[i].length;
        }
    }

    public int curveCount
    {
        get
        {
            return (m_controlPoints.Length - 1) / 3;
        }
    }

    public float length
    {
        get
        {
            return m_length;
        }
    }

    public Vector3[] controlPoints
    {
        get
        {
            return m_controlPoints;
        }
    }

    public Vector3[] GetBezierCurve(int curveIndex)
    {
        if (curveIndex >= curveCount)
        {
            return null;
        }

        int controlPointIndex = curveIndex * 3;
        if (controlPointIndex + 3 >= m_controlPoints.Length)
        {
            return null;
        }

        // Returns a new four-element array of Vector3 structs, so callers can change it without
        // changing the path's points.
        Vector3[] controlPoints = new Vector3[4];
        for (int i = 0; i < 4; i++)
        {
            controlPoints[i] = m_controlPoints[controlPointIndex + i];
        }

        return controlPoints;
    }

    /// <summary>
    /// Works on any point array, using the same 3i..3i+3 slicing as the instance version.
    /// </summary>
    public static Vector3[] GetBezierCurve(int p_curveIndex, Vector3[] p_controlPoints)
    {
        if (p_curveIndex >= GetCurveCount(p_controlPoints))
        {
            return null;
        }

        int controlPointIndex = p_curveIndex * 3;
        if (controlPointIndex + 3 >= p_controlPoints.Length)
        {
            return null;
        }

        Vector3[] controlPoints = new Vector3[4];
        for (int i = 0; i < 4; i++)
        {
            controlPoints[i] = p_controlPoints[controlPointIndex + i];
        }

        return controlPoints;
    }

    /// <summary>
    /// Example: two curves of length 3 and 5 give a total of 8. With t = 0.5 the distance is 4.
    /// Curve 0 fails the test (4-3 = 1 &gt; 0.001), so the running sum becomes 3. Curve 1 passes
    /// (4-8 ≤ 0.001), leaving 1 on that curve and curveT = 1/5 = 0.2.
    /// </summary>
    public Vector3 CalculateBezierPoint(float p_t)
    {
        p_t = Mathf.Clamp01(p_t);

        float distanceOnPath = m_length * p_t;

        int curveIndex = -1;
        float sumOfPreviousCurvesLength = 0f;
        for (int i = 0; i < curveCount; i++)
        {
            // The tolerance lets a distance that rounding puts just past a curve's cumulative end
            // still count as being on that curve, which matters most at t = 1.
            float error = 1e-3f;
            if (distanceOnPath - (sumOfPreviousCurvesLength + m_bezierCurves[i].length) <= error)
            {
                curveIndex = i;
                break;
            }

            sumOfPreviousCurvesLength += m_bezierCurves[i].length;
        }

        float distanceOnCurve = distanceOnPath - sumOfPreviousCurvesLength;
        float curveT = distanceOnCurve / m_bezierCurves[curveIndex].length;

        return m_bezierCurves[curveIndex].CalculateBezierPoint(curveT);
    }

    /// <summary>
    /// Divides a distance per step by the total length to get the fraction of the path per step,
    /// e.g. 2 on a path of length 8 gives 0.25.
    /// </summary>
    public float ConvertSpeedToPercent(float p_speed)
    {
        return p_speed / m_length;
    }

    /// <summary>
    /// Builds a temporary path, so this runs the full constructor, including its length check and
    /// logging.
    /// </summary>
    public static float GetPathLength(Vector3[] p_controlPoints)
    {
        BezierPath path = new BezierPath(p_controlPoints);
        return path.length;
    }

    /// <summary>
    /// Same formula as the instance curveCount, applied to the given array.
    /// </summary>
    public static int GetCurveCount(Vector3[] p_controlPoints)
    {
        return (p_controlPoints.Length - 1) / 3;
    }
}    
