// Stands in for SAS_CurveTools of the Swiss Army Spline asset (namespace SwissArmySpline): a curve through
// its control points, read here as the straight segments between them (local space of its transform).
using System.Collections.Generic;
using UnityEngine;

namespace SwissArmySpline
{
    public class SAS_CurveTools : MonoBehaviour
    {
        [SerializeField] private List<Vector3> controlPoints = new List<Vector3>();

        public float totalLength
        {
            get
            {
                float length = 0f;
                for (int i = 1; i < controlPoints.Count; i++)
                {
                    length += Vector3.Distance(transform.TransformPoint(controlPoints[i - 1]), transform.TransformPoint(controlPoints[i]));
                }
                return length;
            }
        }

        /// <summary>The world point at distance along the curve; fills the up vector and the direction there when asked.</summary>
        public Vector3 GetPointSimple(float distance, bool getUp, ref Vector3 up, bool getDirection, ref Vector3 direction)
        {
            if (controlPoints.Count == 0)
            {
                return transform.position;
            }
            Vector3 point = transform.TransformPoint(controlPoints[0]);
            Vector3 segmentDirection = transform.forward;
            float left = Mathf.Max(0f, distance);
            for (int i = 1; i < controlPoints.Count; i++)
            {
                Vector3 a = transform.TransformPoint(controlPoints[i - 1]);
                Vector3 b = transform.TransformPoint(controlPoints[i]);
                float segment = Vector3.Distance(a, b);
                segmentDirection = (b - a).normalized;
                point = segment > 0f ? Vector3.MoveTowards(a, b, left) : b;
                if (left <= segment)
                {
                    break;
                }
                left -= segment;
            }
            if (getUp)
            {
                up = transform.up;
            }
            if (getDirection)
            {
                direction = segmentDirection;
            }
            return point;
        }
    }
}
