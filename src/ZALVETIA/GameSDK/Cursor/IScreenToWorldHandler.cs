using UnityEngine;

namespace ZALVETIA.GameSDK.Cursor
{
    /// <summary>
    /// The interface for <see cref="ScreenToWorldHandler"/> implementations. <see cref="CursorPositionInjector"/> will inject collected information into this. 
    /// They convert the "CursorPosition_SS" (CursorPosition in ScreenSpace) into the "CursorPosition_WS" (CursorPosition in WorldSpace) based on the information passed in in the CursorPositionInfo struct.
    /// (E.g. XR will always cast a ray out of the camera in the direction of the camera rotation. Perspective camera views, on the other hand, will always pass the pointing ray through the camera)
    /// </summary>
    public interface IScreenToWorldHandler
    {
        /// <summary>
        /// Returns false when the screen position cannot be turned into a world position;
        /// position_WS should then not be used.
        /// </summary>
        bool ScreenToWorld(Camera camera, Vector2 position_SS, out Vector3 position_WS);
    }
}
