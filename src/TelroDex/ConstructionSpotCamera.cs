/*
 * Tags an object with one of five spot-camera kinds, set in the inspector and read via CameraId.
 * It stays in Registry<ConstructionSpotCamera> only while enabled: it adds itself on enable and
 * removes itself on disable.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public class ConstructionSpotCamera : InitializationBehaviour
    {
        public enum SpotCameraTypeEnum
        {
            SpotCamera,
            SpotPalette,
            ColorPalette,
            WorldPalette1,
            WorldPalette2
        }

        [SerializeField]
        private SpotCameraTypeEnum cameraId;

        public SpotCameraTypeEnum CameraId => cameraId;

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            Registry<ConstructionSpotCamera>.AddDistinct(this);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            Registry<ConstructionSpotCamera>.Remove(this);
        }
    }
}
