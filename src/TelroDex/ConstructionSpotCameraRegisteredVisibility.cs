/*
 * Shows its object when a registered spot camera matches any id in visibleOn, reading the registry
 * directly on each service change.
 */
using ZALVETIA.Essentials;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelroDex
{
    public class ConstructionSpotCameraRegisteredVisibility : Visibility
    {
        [SerializeField] List<ConstructionSpotCamera.SpotCameraTypeEnum> visibleOn = new List<ConstructionSpotCamera.SpotCameraTypeEnum>();

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            // An empty list hides the object; the registry is scanned once for each listed id.
            SetVisible(visibleOn.Any(x => Registry<ConstructionSpotCamera>.Elements.Any(y => y.CameraId == x)));
        }
    }
}
