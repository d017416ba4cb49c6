using UnityEngine;

namespace ZALVETIA.GameSDK.Cursor
{
    /// <summary>
    /// The interface for <see cref="ObjectSnapper"/> implementations. <see cref="ObjectSnapper"/> will inject collected information into this. 
    /// They make the pointer snap on objects by modifying the "CursorPosition_WS" based on the information passed in in the <see cref="ObjectSnapperInfo"/> struct.
    /// </summary>
    public interface IObjectSnapper
    {
        /// <summary>
        /// Gets called per five on near-interactable objects resp. when the user's finger is near or on it.
        /// If the performed snap is successful is determines the return value.
        /// </summary>
        bool TrySnapToElement(Camera viewCamera, Vector2 cursorPosition_SS, Vector3 cursorPosition_WS, out Vector3 snappedPosition_WS, out ISelectableElement selectableElement_optional);

        /// <summary>
        /// Determines whether this instance is used for the pipeline <see cref="TrySnapToElement(Camera, Vector2, Vector3, out Vector3, out ISelectableElement)"/>
        /// </summary>
        bool Active { get; }

        /// <summary>
        /// Priority for chaining this with other <see cref="IObjectSnapper"/> implementations.
        /// </summary>
        int Priority { get; }
    }
}
