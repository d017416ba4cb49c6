/*
 * Geometry helpers for plane-relative angles and segment tests. One builds an in-plane reference
 * direction and measures signed angles against it. One tests whether two 2D segments cross using
 * sign comparisons only. Two project a point onto a segment, one returning the distance and one
 * using an epsilon to decide whether a vertex lies strictly inside a mesh edge.
 */
using UnityEngine;

namespace ZALVETIA.LosslessMeshSimplifier
{
    static public class MathHelpers
    {
        /// <summary>
        /// Crosses the normal with world up and with world right and keeps the longer result, which
        /// is the axis less parallel to the normal. The result lies in the plane but is not
        /// normalized. Example: normal (0,1,0) gives zero against up, so (0,0,-1) from right is
        /// returned.
        /// </summary>
        static public Vector3 GetReferenceUpOnPlane(Vector3 planeNormal){
            Vector3 ret = Vector3.Cross(planeNormal, Vector3.up);
            Vector3 alt = Vector3.Cross(planeNormal, Vector3.right);
            if(ret.magnitude > alt.magnitude)
                return ret;
            return alt;
        }

        static public float GetAngleOnPlane(Vector3 d, Vector3 planeNormal, Vector3 referenceUp){
            // Degrees in -180..180, measured from d toward referenceUp around planeNormal.
            return Vector3.SignedAngle( d, referenceUp, planeNormal);
        }

        /// <summary>
        /// Solves a1 + s(a2-a1) = b1 + u(b2-b1) with s = num/den and u = num2/den2. It requires
        /// both in [0,1] through sign checks instead of division, so touching endpoints count and
        /// parallel or collinear segments return false. Example: (0,0)-(2,0) against (1,-1)-(1,1)
        /// gives num 2 and den 4, so s is 0.5.
        /// </summary>
        static public bool DoLineSegmentsIntersect(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2){
            var x = a2 - a1;
            var y = b1 - b2;
            
            var t1 = a1 - b1;
            float num   = y.y * t1.x - y.x * t1.y;
            float den   = x.y * y.x - x.x * y.y;
            float num2  = x.x * t1.y - x.y * t1.x;
            float den2  = x.y * y.x - x.x * y.y;
            bool ret = true;
            if(den == 0f || den2 == 0){
                ret = false;
            }
            else{
                if (den > 0f) {
                    if (num < 0f || num > den)
                    {
                        ret = false;
                    }
                } else if (num > 0f || num < den)
                {
                    ret = false;
                }

                if (ret && den2 > 0) {
                    if (num2 < 0f || num2 > den2)
                    {
                        ret = false;
                    }
                } else if (num2 > 0f || num2 < den2)
                {
                    ret = false;
                }
            }
            
            return ret;
   
        }

        static public float DistanceFromLineSegment(Vector3 segmentStart, Vector3 segmentEnd, Vector3 position){   
            var lineDir = (segmentEnd - segmentStart);

            var dot0 = Vector3.Dot(position - segmentStart, lineDir);

            // A zero-length segment gives dot0 of 0 and therefore the distance to segmentStart.
            if(dot0 <= 0.0f){
                return Vector3.Distance(position, segmentStart); // Clamp to Line Segment
            }

            var dot1 = Vector3.Dot(lineDir, lineDir);

            if(dot1 <= dot0){
                return Vector3.Distance(position, segmentEnd); // Clamp to Line Segment
            }

            var t = dot0 / dot1;

            var pointOnLine = segmentStart + t * lineDir;

            return Vector3.Distance(position, pointOnLine);
        }

        static public bool IsVertexOnEdge(Vertex v, Edge edge, float epsilon){
            // Points within epsilon of either endpoint are rejected, and the projection must fall
            // strictly between the ends, so only interior points qualify.
            if(Vector3.Distance(v.pos, edge.v0.pos) < epsilon || Vector3.Distance(v.pos, edge.v1.pos) < epsilon)
                return false;
            
            var lineDir = (edge.v1.pos - edge.v0.pos);

            var dot0 = Vector3.Dot(v.pos - edge.v0.pos, lineDir);

            if(dot0 <= 0.0f){
                return false; // Clamp to Line Segment
            }

            var dot1 = Vector3.Dot(lineDir, lineDir);

            if(dot1 <= dot0){
                return false; // Clamp to Line Segment
            }

            var t = dot0 / dot1;

            var pointOnLine = edge.v0.pos + t * lineDir;

            return Vector3.Distance(v.pos, pointOnLine) < epsilon;
        }
    }
}
