/*
 * Represents one cubic Bezier segment through four points and measures its arc length with a
 * 20-segment polyline, so points can be found by distance as well as by parameter. CalculateLength
 * fills a cumulative length table that ConvertActualLengthToLogicalLength later interpolates. That
 * table must be built, by the four-argument constructor or the Length getter, before
 * CalculateBezierPointByLength is used.
 */
using System;
using UnityEngine;

[Serializable]
public class BezierCurve
{
    private const int MAX_SEGMENT_FOR_ACTUAL_LENGTH = 20;

    public Vector3 startPoint;
    public Vector3 endPoint;
    /// <summary>
    /// The tangent fields hold absolute control-point positions, not offsets: they go straight into
    /// the cubic formula as P1 and P2.
    /// </summary>
    public Vector3 startTangent;
    public Vector3 endTangent;

    [HideInInspector] public bool isEndTangentStraightened;

    private float length;
    /// <summary>
    /// actualLengthTable[i] holds the polyline length from t=0 up to t=(i+1)/20, so the last entry
    /// equals length.
    /// </summary>
    private float[] actualLengthTable = new float[MAX_SEGMENT_FOR_ACTUAL_LENGTH];

    public float Length
    {
        get
        {
            // Zero is treated as not yet measured, so a curve whose length really is zero is
            // measured again on every read.
            if (length == 0)
            {
                CalculateLength();
            }

            return length;
        }
    }

    public BezierCurve()
    {
        length = 0f;
    }

    public BezierCurve(Vector3 startPoint, Vector3 endPoint, Vector3 startTangent, Vector3 endTangent)
    {
        this.startPoint = startPoint;
        this.endPoint = endPoint;
        this.startTangent = startTangent;
        this.endTangent = endTangent;

        CalculateLength();
    }

    void CalculateLength()
    {
        Vector3 lastPoint = CalculateBezierPoint(0);
        Vector3 interpolatedPoint;

        float deltaForEachStep = 1.0f / MAX_SEGMENT_FOR_ACTUAL_LENGTH;

        length = 0;

        for (int i = 0; i < MAX_SEGMENT_FOR_ACTUAL_LENGTH; ++i)
        {
            interpolatedPoint = CalculateBezierPoint((i+1) * deltaForEachStep);
            length += Vector3.Distance(interpolatedPoint, lastPoint);
            actualLengthTable[i] = length;
            lastPoint = interpolatedPoint;
        }
    }

    private Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        float u = 1 - t;   // 1-t
        float tt = t * t;  // t^2
        float uu = u * u;  // (1-t)^2
        float uuu = uu * u; // (1-t)^3
        float ttt = tt * t; // t^3


        Vector3 curve = uuu * p0; // (1-t)^3 * P0
        curve += 3 * uu * t * p1; // 3 * (1-t)^2 * t * P1
        curve += 3 * u * tt * p2; // 3 * (1-t) * t^2 * P2
        curve += ttt * p3;        // t^3 * P3

        return curve;
    }

    public Vector3 CalculateBezierPoint(float t)
    {
        return CalculateBezierPoint(t, startPoint, startTangent, endTangent, endPoint);
    }

    public Vector3 CalculateBezierPointByLength(float length, out float t)
    {
        t = ConvertActualLengthToLogicalLength(length);
        return CalculateBezierPoint(t, startPoint, startTangent, endTangent, endPoint);

    }

    /// <summary>
    /// Maps a distance along the curve to the parameter t by linear interpolation inside the table
    /// entry that covers it. With entries 1, 2, 3 and length 2.5, the loop stops at i=2 with
    /// remainingLength=2, giving 2*0.05 + 0.5/1*0.05 = 0.125. Distances past the last entry return
    /// 1.
    /// </summary>
    float ConvertActualLengthToLogicalLength(float length)
    {
        float logicalLength = 0;
        float deltaForEachStep = 1.0f / (float)MAX_SEGMENT_FOR_ACTUAL_LENGTH;

        float remainingLength = 0.0f;

        for (int i = 0; i < MAX_SEGMENT_FOR_ACTUAL_LENGTH; ++i)
        {
            if (length > actualLengthTable[i])
            {
                remainingLength = actualLengthTable[i];
                continue;
            }

            logicalLength = (float)i * deltaForEachStep +  ((length - remainingLength) / (actualLengthTable[i] - remainingLength) * deltaForEachStep);
            return logicalLength;
        }

        return 1.0f;
    }

    public BezierCurve Clone()
    {
        return new BezierCurve(CloneVector3(startPoint), CloneVector3(endPoint), CloneVector3(startTangent), CloneVector3(endTangent));
    }

    public Vector3 CloneVector3(Vector3 v)
    {
        return new Vector3(v.x, v.y, v.z);
    }
}
