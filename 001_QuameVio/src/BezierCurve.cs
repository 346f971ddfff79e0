/*
 * Stores a cubic Bézier curve's four control points and lets callers sample it by fraction of
 * distance travelled instead of by raw parameter. The constructor walks the curve in 100 straight
 * chords and records their running lengths, and the public point lookup maps a length fraction
 * through that table onto the curve parameter before evaluating the polynomial.
 */
using UnityEngine;

public class BezierCurve 
{
	private const int m_segments = 100;

	[SerializeField][HideInInspector] private Vector3[] m_controlPoints;
    [SerializeField][HideInInspector] private float m_length;
	[SerializeField][HideInInspector] private float[] m_arcLengths;

	public BezierCurve(Vector3 p_a, Vector3 p_b, Vector3 p_c, Vector3 p_d)
	{
		// Store Control points
		m_controlPoints = new Vector3[4];
		m_controlPoints[0] = p_a;
		m_controlPoints[1] = p_b;
		m_controlPoints[2] = p_c;
		m_controlPoints[3] = p_d;

		// Calculate arc length
		m_arcLengths = new float[m_segments + 1];
		m_arcLengths[0] = 0;
		float arcLength = 0;
		Vector3 cur = CalculateBezierPoint(0f, p_a, p_b, p_c, p_d);
		for(int i = 1; i <= m_segments; ++i)
		{
			Vector3 p = CalculateBezierPoint(Mathf.Min(1f, (float)i/m_segments), p_a, p_b, p_c, p_d);
			Vector3 delta = cur - p;
			arcLength += Vector3.Magnitude(delta);
			m_arcLengths[i] = arcLength;
			cur = p;
		}
		m_length = arcLength;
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

	private Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		float u = 1 - t;
		float tt = t*t;
		float uu = u*u;
		float u3 = uu * u;
		float t3 = tt * t;

		Vector3 p = u3 * p0;
		p += 3 * uu * t * p1;
		p += 3 * u * tt * p2;
		p += t3 * p3;
		return p;
	}

	/// <summary>
	/// Turns a fraction of total length into a curve parameter: a binary search finds the table
	/// entry at or just below that distance, then interpolates inside that chord, e.g. a distance a
	/// quarter of the way from entry 40 to 41 gives (40+0.25)/100 = 0.4025.
	/// </summary>
	private float Map(float p_t)
	{
		float arcDist = p_t * m_arcLengths[m_segments];
		int start = 0;
		int end = m_segments;
		int lowerBound = 0;
		while(start < end)
		{	
			lowerBound = start + ((end-start) / 2);
			if(m_arcLengths[lowerBound] < arcDist)
			{
				start = lowerBound + 1;
			} 
			else 
			{
				end = lowerBound;
			}
		}

	
		if(m_arcLengths[lowerBound] > arcDist)
		{
			lowerBound--;
		}

		float edgeDist = m_arcLengths[lowerBound];
		if(edgeDist == arcDist)
		{
			return (float)lowerBound / (float)m_segments;
		}
		else
		{
			return (((float)lowerBound + (arcDist - edgeDist) / (m_arcLengths[lowerBound+1] - edgeDist))) / m_segments;
		}
	}

	public Vector3 CalculateBezierPoint (float p_t)
	{
		return CalculateBezierPoint(Map(p_t), m_controlPoints[0], m_controlPoints[1], m_controlPoints[2], m_controlPoints[3]);
	}
}
