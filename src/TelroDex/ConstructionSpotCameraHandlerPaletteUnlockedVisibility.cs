/*
 * Shows its object while any registered spot camera has one of the ids listed in visibleOn,
 * rechecked on each service change.
 */
using ZALVETIA.Essentials;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    public class ConstructionSpotCameraHandlerPaletteUnlockedVisibility : Visibility<ConstructionSpotCameraHandler>
    {
        [SerializeField] List<ConstructionSpotCamera.SpotCameraTypeEnum> visibleOn;
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            // An empty visibleOn list keeps the object hidden.
            SetVisible(Registry<ConstructionSpotCamera>.Elements.Any(x => visibleOn.Contains(x.CameraId)));
        }
    }
}
