/*
 * Serialized tuning values for object snappers: selection radii for touch, cursor and XR input,
 * plus the depth band around a plane that counts for XR selection. Each one is exposed read-only.
 */
using ZALVETIA.Essentials.CheatGui;
using UnityEngine;

namespace ZALVETIA.GameSDK.Cursor
{
    [System.Serializable]
    public class ObjectSnapperSnappingSettings
    {
        [SerializeField, CheatGuiDisplayable(true, true, true)] float _selectionRadiusTouch_cm = 0.35f;

        /// <summary>
        /// A fraction of screen width, limited to 0..1 in the inspector, so the default 0.015 is
        /// about 29 pixels on a 1920-wide screen.
        /// </summary>
        [SerializeField, Range(0, 1)] float _selectionRadiusPercentOfScreenWidth_Cursor = 0.015f;

        [SerializeField] float _selectionRadiusXR_cm = 5.0f;
        /// <summary>
        /// x is the depth in front of the plane and y the depth behind it.
        /// </summary>
        [SerializeField, Tooltip("[0.2, 0.2] would mean from 20cm in front of and 20cm behind of plane is valid")] Vector2 _validZPlaneSelectionArea_XR = new Vector2(0.2f, 0.2f);

        public float SelectionRadiusTouch_cm => _selectionRadiusTouch_cm;
        public float SelectionRadiusPercentOfScreenWidth_Cursor => _selectionRadiusPercentOfScreenWidth_Cursor;
        public float SelectionRadiusXR_cm => _selectionRadiusXR_cm;
        public Vector2 ValidZPlaneSelectionArea_XR => _validZPlaneSelectionArea_XR;
    }
}
