using ZALVETIA.Essentials;
using ZALVETIA.Essentials.APIExtension;
using ZALVETIA.Essentials.APIExtension.UnityEngineExtension;
using ZALVETIA.Essentials.States;
using ZALVETIA.Essentials.Timeline;

namespace TelroDex
{
    /// <summary>
    /// LateUpdate is empty, so each frame only the base visibility behaviour applies.
    /// </summary>
    public class CursorVisibility : Visibility<BrickSelectionHandler>
    {
        void LateUpdate()
        {
        } 
    }
}
