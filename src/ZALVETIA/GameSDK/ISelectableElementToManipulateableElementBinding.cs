/*
 * Passes a selected element on as a manipulable element by casting it, which yields null for
 * elements that do not implement IManipulateableElement.
 */
using ZALVETIA.Essentials;

namespace ZALVETIA.GameSDK
{
    public class ISelectableElementToManipulateableElementBinding : BindingToBinding<ISelectableElement, IManipulateableElement>
    {
        protected override IManipulateableElement GetData( ISelectableElement source )
        {
            return source as IManipulateableElement;
        }
    }
}
