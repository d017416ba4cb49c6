/*
 * Holds flags and a text color for a brick debug view, plus a static helper that draws an
 * axis-aligned wireframe box out of Debug.DrawLine segments.
 */
using System.Diagnostics;
using UnityEngine;
using ZALVETIA.Essentials;
using Debug = UnityEngine.Debug;

namespace TelroDex
{
    public class BrickDebug : InitializationBehaviour
    {
        public bool showGraphDistance;
        public bool onlyShowSelectedBrick;
        public bool showDirectionPivots;
        public bool showDisplacement;
        public bool showBrickID;
        /// <summary>
        /// Because of the Conditional attribute, calls to DrawBox are dropped at compile time
        /// unless the calling code defines DEBUG; extents are half-sizes, so the box spans center ±
        /// extents on each axis.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DrawBox(Vector3 center, Vector3 extents, Color color, float duration)
        {
            // Corners p1–p4 form the face at -z and p5–p8 the face at +z, wound the same way; with
            // center (0,0,0) and extents (1,2,3), p1 is (-1,-2,-3) and p7 is (1,2,3).
            Vector3 p1 = center + new Vector3(-extents.x, -extents.y, -extents.z);
            Vector3 p2 = center + new Vector3( extents.x, -extents.y, -extents.z);
            Vector3 p3 = center + new Vector3( extents.x,  extents.y, -extents.z);
            Vector3 p4 = center + new Vector3(-extents.x,  extents.y, -extents.z);
            Vector3 p5 = center + new Vector3(-extents.x, -extents.y,  extents.z);
            Vector3 p6 = center + new Vector3( extents.x, -extents.y,  extents.z);
            Vector3 p7 = center + new Vector3( extents.x,  extents.y,  extents.z);
            Vector3 p8 = center + new Vector3(-extents.x,  extents.y,  extents.z);

            // The last argument turns depth testing off, so lines stay visible behind geometry.
            Debug.DrawLine(p1, p2, color, duration, false);
            Debug.DrawLine(p2, p3, color, duration, false);
            Debug.DrawLine(p3, p4, color, duration, false);
            Debug.DrawLine(p4, p1, color, duration, false);
            
            Debug.DrawLine(p5, p6, color, duration, false);
            Debug.DrawLine(p6, p7, color, duration, false);
            Debug.DrawLine(p7, p8, color, duration, false);
            Debug.DrawLine(p8, p5, color, duration, false);
            
            // These lines join each -z corner to its +z partner, completing the twelve edges.
            Debug.DrawLine(p1, p5, color, duration, false);
            Debug.DrawLine(p2, p6, color, duration, false);
            Debug.DrawLine(p3, p7, color, duration, false);
            Debug.DrawLine(p4, p8, color, duration, false);
        }
        public bool active = true;
        public bool showMass = true;
        public bool showCenterOfMass = true;
        public bool showSolverIndex = true;
        public Color textColor = Color.magenta;
    }
}
