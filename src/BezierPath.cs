/*
 * Chains BezierCurve segments into a path under a GameObject and answers position and direction
 * queries in two ways: by a parameter whose integer part picks the segment, or by distance along
 * the path. Curve points are stored relative to the object, and each returned position adds
 * transform.position; rotation and scale are not applied. The distance queries rely on each
 * curve's cached length table. OnDrawGizmos draws the chain as magenta line strips in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BezierPath : MonoBehaviour
{

    public int NumCurves
    {
        get
        {
            return bezierCurve.GetLength(0);
        }
    }

    public float Width
    {
        get
        {
            int numCurves = NumCurves;
            if (numCurves > 0)
            {
                // Start x of the first curve minus end x of the last; for a path laid out by
                // InitializePoints, which runs toward +x, this comes out negative.
                return bezierCurve[0].startPoint.x - bezierCurve[numCurves - 1].endPoint.x;
            }

            return 0.0f;
        }
    }

    public float TotalLength
    {
        get
        {
            // The sum is kept once it is nonzero, so later edits to the curves do not change the
            // reported total.
            if (totalLength == 0)
            {
                int numCurves = bezierCurve.GetLength(0);

                for (int i = 0; i < numCurves; ++i)
                {
                    totalLength += bezierCurve[i].Length;

                }
            }
            return totalLength;
        }
    }

    [HideInInspector]
    public BezierCurve[] bezierCurve;

    private float totalLength;

    public float defaultSegmentLength = 5f;
    public float defaultTangentLength = 1f;
    public bool drawPathAlways = true;

    private int drawingDetail = 10;

    public Vector3 offset = new Vector3(10f, 0f, 0f);
    public BezierPath()
    {
    }

    void OnDrawGizmosSelected()
    {
    }

    /// <summary>
    /// Lays the curves out in a straight line along +x from offset, each defaultSegmentLength long,
    /// with tangent handles defaultTangentLength inward from each end. Each curve starts at the
    /// previous curve's end, so the chain is continuous. With two curves, length 5 and offset
    /// (10,0,0), curve 0 runs from x=10 to 15 and curve 1 from 15 to 20.
    /// </summary>
    public void InitializePoints()
    {
        int NumCurves = bezierCurve.GetLength(0);

        if (NumCurves == 0)
        {
            return;
        }

        int i = 0;
        bezierCurve[i].startPoint = Vector3.zero + offset;
        bezierCurve[i].startTangent = bezierCurve[i].startPoint + Vector3.right * defaultTangentLength;

        for (i = 0; i < NumCurves - 1; ++i)
        {
            bezierCurve[i].endPoint = Vector3.zero + offset;
            bezierCurve[i].endPoint.x += (i + 1) * defaultSegmentLength;
            bezierCurve[i].endTangent = bezierCurve[i].endPoint + Vector3.left * defaultTangentLength;

            bezierCurve[i + 1].startPoint = bezierCurve[i].endPoint;
            bezierCurve[i + 1].startTangent = bezierCurve[i + 1].startPoint + Vector3.right * defaultTangentLength;
        }

        // After the loop i is NumCurves-1, so these lines close the last curve.
        bezierCurve[i].endPoint = Vector3.right * defaultSegmentLength * (NumCurves) + offset;
        bezierCurve[i].endTangent = bezierCurve[i].endPoint + Vector3.left * defaultTangentLength;
    }

    public bool GetPosition(float t, out Vector3 position)
    {
        // For t=2.3 this selects curve 2 with local parameter 0.3; a t at or past NumCurves clamps
        // to the end of the last curve and reports the path as ended.
        int whichCurve = (int)t;
        float curveT = t - whichCurve;
        bool hasEnded = false;

        int NumCurves = bezierCurve.GetLength(0);
        if (whichCurve >= NumCurves)
        {
            whichCurve = NumCurves - 1;
            curveT = 1.0f;
            hasEnded = true;
        }

        position = bezierCurve[whichCurve].CalculateBezierPoint(curveT);
        position += transform.position;

        return hasEnded;
    }

    public bool GetPositionAndDirection(float t, out Vector3 position, out Vector3 dir)
    {
        int NumCurves = bezierCurve.GetLength(0);
        bool hasEnded = GetPosition(t, out position);
        Vector3 post;

        // The direction is a difference over 0.05 in parameter and is not normalized; near the end
        // it samples backward from NumCurves-0.05, so the vector still points forward.
        if (t + 0.05f > NumCurves)
        {
            GetPosition(NumCurves - 0.05f, out post);
            dir = position - post;
        }
        else
        {
            GetPosition(t + 0.05f, out post);
            dir = post - position;
        }
        
        return hasEnded;
    }

    public bool GetPositionReal(float dist, out Vector3 position, out float t)
    {
        int whichCurve;

        float lengthSoFar = 0.0f;

        int NumCurves = bezierCurve.GetLength(0);
        // Walks the running total of curve lengths to find the segment holding dist, then turns
        // dist into a distance within that segment. With lengths 4 and 6 and dist 7, the loop
        // stops at curve 1 and leaves dist=3.
        for (whichCurve = 0; whichCurve < NumCurves; ++whichCurve)
        {
            lengthSoFar += bezierCurve[whichCurve].Length;
            if (dist < lengthSoFar)
            {
                lengthSoFar -= bezierCurve[whichCurve].Length;
                dist -= lengthSoFar;
                break;
            }
        }

        bool hasEnded = false;

        if (whichCurve >= NumCurves)
        {
            whichCurve = NumCurves - 1;
            t = NumCurves;
            hasEnded = true;
            position = bezierCurve[whichCurve].CalculateBezierPoint(1.0f);
        }
        else
        {
            position = bezierCurve[whichCurve].CalculateBezierPointByLength(dist, out t);
            // The returned t uses the same encoding as GetPosition, segment index plus local
            // parameter, so it can be passed back into GetPosition.
            t = t + whichCurve;
        }

        position += transform.position;

        return hasEnded;        
    }

    public bool GetPositionAndDirectionReal(float dist, out Vector3 position, out Vector3 dir)
    {
        int NumCurves = bezierCurve.GetLength(0);
        float t = 0.0f;
        bool hasEnded = GetPositionReal(dist, out position, out t);
        Vector3 post;

        if (t + 0.05f > NumCurves)
        {
            GetPosition(NumCurves - 0.05f, out post);
            dir = position - post;
        }
        else
        {
            GetPosition(t + 0.05f, out post);
            dir = post - position;
        }

        return (hasEnded);
    }

    void OnDrawGizmos()
    {
        if (!drawPathAlways)
        {
            return;
        }

        Gizmos.color = Color.magenta;

        // A detail of zero would divide by zero in the sample parameters below.
        if (drawingDetail < 1)
        {
            drawingDetail = 1;
        }

        // Drawing bezier curve
        int NumCurves = bezierCurve.GetLength(0);

        Vector3 basePos = transform.position;
        for (int i = 0; i < NumCurves; ++i)
        {
            for (int j = 0; j < drawingDetail; ++j)
            {
                Gizmos.DrawLine(
                    basePos + bezierCurve[i].CalculateBezierPoint((float)(j) / (float)drawingDetail),
                    basePos + bezierCurve[i].CalculateBezierPoint((float)(j + 1) / (float)drawingDetail));
            }
        }
    }
}
