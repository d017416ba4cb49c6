/*
 * Binds Visibility to BrickSelectionHandler and defines an empty LateUpdate.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;

namespace TelroDex
{
    public class CursorVisibility : Visibility<BrickSelectionHandler>
    {
        void LateUpdate()
        {
        } 
    }
}
