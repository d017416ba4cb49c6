using UnityEngine;

namespace ZALVETIA.GameSDK.Cursor
{
    /// <summary>
    /// The interface for <see cref="CursorPositionManipulator"/> implementations. CursorPositionManipulators will inject collected information into this. 
    /// They set the "CursorPosition", the position that should be used for hit detection and representation.
    /// For interacting with the world the cursor position gets passed through all active manipulators which manipulate it according to the information passed in in the CursorPositionInfo struct.
    /// (E.g. VituaL Reality will always cast a ray out of the camera which is then used as indication in which direction the camera vector should head towards regardless of the indicated finger position in screenspace)
    /// </summary>
    public interface ICursorPositionManipulator
    {
        /// <summary>
        /// Returns whether a manipulated screen-space position was produced; manipulators are
        /// chained by Priority while Active.
        /// </summary>
        bool Perform(Vector2 cursorPosition_SS, out Vector2 cursorPosition_SS_Manipulated);

        /// <summary>
        /// Determines whether this instance is used for the pipeline <see cref="Perform(Vector2, out Vector2)"/>
        /// </summary>
        bool Active { get; }

        /// <summary>
        /// Priority for chaining this with other <see cref="ICursorPositionManipulator"/> implementations.
        /// </summary>
        int Priority { get; }
    }
}
