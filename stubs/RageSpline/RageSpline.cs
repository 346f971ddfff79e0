// Stand-in for RageSpline and IRageSpline (RageSpline): stores the spline's points and evaluates positions on its cubic Bezier segments; no mesh is built.
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IRageSpline
{
    int GetPointCount();
    Vector3 GetPosition(int index);
    Vector3 GetPositionWorldSpace(int index);
    Vector3 GetInControlPosition(int index);
    Vector3 GetOutControlPosition(int index);
    void AddPoint(int index, Vector3 position);
    void AddPoint(int index, Vector3 position, Vector3 inCtrl, Vector3 outCtrl, float width, bool natural);
    void SetPoint(int index, Vector3 position);
    void RemovePoint(int index);
    void ClearPoints();
    Vector3 GetPoint(float splinePosition);
    Vector3 GetPointWorldSpace(float splinePosition);
}

[Serializable]
public class RageSplinePoint
{
    public Vector3 point;
    public Vector3 inCtrl;
    public Vector3 outCtrl;
    public float widthMultiplier = 1f;
    public bool natural;
}

public class RageSpline : MonoBehaviour, IRageSpline
{
    public List<RageSplinePoint> points = new List<RageSplinePoint>();

    public int GetPointCount() => points.Count;
    public Vector3 GetPosition(int index) => points[index].point;
    public Vector3 GetPositionWorldSpace(int index) => transform.TransformPoint(points[index].point);
    // Control points are kept relative to their point, as RageSpline keeps them.
    public Vector3 GetInControlPosition(int index) => points[index].point + points[index].inCtrl;
    public Vector3 GetOutControlPosition(int index) => points[index].point + points[index].outCtrl;

    public void AddPoint(int index, Vector3 position) => AddPoint(index, position, Vector3.zero, Vector3.zero, 1f, false);

    public void AddPoint(int index, Vector3 position, Vector3 inCtrl, Vector3 outCtrl, float width, bool natural)
    {
        points.Insert(Mathf.Clamp(index, 0, points.Count), new RageSplinePoint { point = position, inCtrl = inCtrl, outCtrl = outCtrl, widthMultiplier = width, natural = natural });
    }

    public void SetPoint(int index, Vector3 position) { points[index].point = position; }
    public void RemovePoint(int index) { points.RemoveAt(index); }
    public void ClearPoints() { points.Clear(); }

    // splinePosition 0..1 runs from the first point to the last, each segment taking an equal share.
    public Vector3 GetPoint(float splinePosition)
    {
        if (points.Count == 0) return Vector3.zero;
        if (points.Count == 1) return points[0].point;
        int segments = points.Count - 1;
        float f = Mathf.Clamp01(splinePosition) * segments;
        int i = Math.Min((int)f, segments - 1);
        float t = f - i, u = 1f - t;
        Vector3 p0 = points[i].point, p1 = GetOutControlPosition(i), p2 = GetInControlPosition(i + 1), p3 = points[i + 1].point;
        return p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
    }

    public Vector3 GetPointWorldSpace(float splinePosition) => transform.TransformPoint(GetPoint(splinePosition));
}
