using UnityEngine;

namespace ZALVETIA.GameSDK
{
    /// <summary>
    /// An IManipulateableElement.
    /// </summary>
    public interface IManipulateableElement : ISelectableElement
    {
        // Is this manipulateble already grabbed by an instance
        bool CanBeManipulatedBy(IElementManipulator manipulator);
    }
}
