/*
 * Computes two UI scale factors, one for text and one for visual elements, and exposes them
 * through GetScale. UpdateScale runs once after the base awake and can be called again. It picks
 * manual values, fixed values per platform, or, for handheld and web platforms, a value
 * interpolated from the physical screen width. It then caps both factors on screens closer to 4:3
 * and calls SetChanged.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.EventSystems;

 public class ScreenBasedUIScaler : SingletonInitializationBehaviour<ScreenBasedUIScaler>
    {
        public enum Mode { TextElements, VisualElements }
        /// <summary>
        /// Fallback widths in centimetres, used on their platforms only when the measured width is
        /// zero.
        /// </summary>
        const float defaultMobileCM = 11;
        const float iPhoneXCM = 13.5f;
        const float defaultSwitchHandheldCM = 13.7f;
        const float defaultVitaCM = 18.36f;
        const float defaultWebGLCM = 30f;
        [Header("Settings", order = 0), Header("Manual Scale?", order = 1)]
        [SerializeField]
        bool useManualScale;
        public float GetScale(Mode mode)
        {
            if (mode == Mode.TextElements)
                return scaleFactorText;
            return scaleFactorVisual;
        }

        protected override System.Collections.IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();
            UpdateScale();
        }

        public void UpdateScale()
        {
            if (useManualScale)
            {
                scaleFactorText = manualScaleText;
                scaleFactorVisual = manualScaleVisual;
                // Manual values bypass platform choice, width interpolation and the aspect caps
                // below.
                return;
            }
            // Zero marks "not chosen yet": platforms that set no factor leave it zero, so the
            // width-based interpolation below runs for them.
            scaleFactorText = 0;
            scaleFactorVisual = 0;
            float screenCM = ScreenDimension.GetScreenWidthInCm();
            // Only the log message depends on this dpi check; screenCM is used as returned.
            if (Screen.dpi == 0)
                Debug.Log($"Can not detect screen width, will use {screenCM} cm");
            else Debug.Log($"Detected screen width {screenCM} cm");
            switch (PlatformHelper.GetPlatform())
            {
                case PlatformHelper.Platform.Editor:
                    scaleFactorText = 1;
                    scaleFactorVisual = 1;
                    break;
                case PlatformHelper.Platform.Windows:
                case PlatformHelper.Platform.Mac:
                case PlatformHelper.Platform.Linux:
                case PlatformHelper.Platform.WSA:
                    scaleFactorText = scaleStandaloneText;
                    scaleFactorVisual = scaleStandaloneVisuals;
                    break;
                case PlatformHelper.Platform.XBoxOne:
                case PlatformHelper.Platform.PS4:
                    scaleFactorText = scaleTVConsolesText;
                    scaleFactorVisual = scaleTVConsolesVisual;
                    break;
                case PlatformHelper.Platform.Ios:
                case PlatformHelper.Platform.Android:
                case PlatformHelper.Platform.WP8:
                    if (screenCM == 0)
                        screenCM = defaultMobileCM;
                    // A 2436 x 1125 screen gets the fixed iPhoneXCM width, replacing the measured
                    // one.
                    if (Screen.width == 2436 && Screen.height == 1125)
                        screenCM = iPhoneXCM;
                    break;
                case PlatformHelper.Platform.Switch:
                    if (screenCM == 0)
                        screenCM = defaultSwitchHandheldCM;
                    break;
                case PlatformHelper.Platform.Vita:
                    if (screenCM == 0)
                        screenCM = defaultVitaCM;
                    break;
                case PlatformHelper.Platform.WebGL:
                    if (screenCM == 0)
                        screenCM = defaultWebGLCM;
                    break;
            }

            // Example with default fields: a 15 cm screen gives a lerp factor of 0.5 and both
            // factors 1.5, while an 8 cm screen clamps to 10 cm and gives 2.
            if (scaleFactorText == 0)
            {
                //lock in the device size
                float device_ScreenCM = Mathf.Clamp(screenCM, smallDeviceWidthThreshold_CM, largeDeviceWidthThreshold_Cm);
                //get the size lerp factor: 0 to 1
                float sizeCategoryLerpFactor = Mathf.InverseLerp(smallDeviceWidthThreshold_CM, largeDeviceWidthThreshold_Cm, device_ScreenCM);
                //calculate device specific based on categroy and device specifics
                scaleFactorText = Mathf.Lerp(smallDeviceScaleText, largeDeviceScaleText, sizeCategoryLerpFactor);
                scaleFactorVisual = Mathf.Lerp(smallDeviceScaleVisual, largeDeviceScaleVisual, sizeCategoryLerpFactor);
            }
            
            // Landscape 16:9 maps to 0 and 4:3 to 1; wider screens clamp to 0, and portrait ratios
            // below 1 clamp to 1.
            float ratio = (float)Screen.width / Screen.height;
            //4/3 inverse lerp based on aspect ratio
            float normRatio = Mathf.Clamp01(Mathf.InverseLerp(16f / 9, 4f / 3, ratio));
            // Example: a text factor of 1.5 at 4:3 gets the cap 1.39 and becomes 1.39, halfway
            // between 16:9 and 4:3 the cap is 1.445, and at 16:9 the cap equals the factor. A cap
            // of zero or less is skipped.
            if (maxTextScaleFor_4_3 > 0)
            {
                //lerp(default, 4/3, normRatio)
                float maxTextScale = Mathf.Lerp(scaleFactorText, maxTextScaleFor_4_3, normRatio);
                scaleFactorText = Mathf.Min(scaleFactorText, maxTextScale);
            }
            if (maxVisualScaleFor_4_3 > 0)
            {
                float maxVisualScale = Mathf.Lerp(scaleFactorVisual, maxVisualScaleFor_4_3, normRatio);
                scaleFactorVisual = Mathf.Min(scaleFactorVisual, maxVisualScale);
            }

            Debug.Log("Using UI Scale Factors text=" + scaleFactorText + " visuals=" + scaleFactorVisual);
            SetChanged();
        }

        /// <summary>
        /// Widths between the two thresholds interpolate linearly; widths outside them use the
        /// scales of the nearest end.
        /// </summary>
        [Header("Reference-Sizes", order = 0), Header("Small Devices", order = 1)]
        [SerializeField, Tooltip("devices with width <= this are categorized small")]
        float smallDeviceWidthThreshold_CM = 10f;
        [SerializeField, Tooltip("UI Text Scale for small devices")]
        float smallDeviceScaleText = 2;
        [SerializeField, Tooltip("UI Scale for small devices")]
        float smallDeviceScaleVisual = 2;
        [Header("Large Devices", order = 1), SerializeField, Tooltip("devices with width >= this are categorized large")]
        float largeDeviceWidthThreshold_Cm = 20f;
        [SerializeField, Tooltip("UI Text Scale for large devices")]
        float largeDeviceScaleText = 1.0f;
        [SerializeField, Tooltip("UI Scale for large devices")]
        float largeDeviceScaleVisual = 1.0f;
        [SerializeField]
        float manualScaleText = 1;
        [SerializeField]
        float manualScaleVisual = 1;

        /// <summary>
        /// These apply to standalone and TV console platforms; setting a text value here to 0 makes
        /// those platforms fall through to width interpolation.
        /// </summary>
        [Header("Static Scales")]
        [SerializeField]
        float scaleStandaloneText = 1;
        [SerializeField]
        float scaleStandaloneVisuals = 1;
        [SerializeField]
        float scaleTVConsolesText = 1.5f;
        [SerializeField]
        float scaleTVConsolesVisual = 1.5f;
        [SerializeField]
        float maxTextScaleFor_4_3 = 1.39f;
        [SerializeField]
        float maxVisualScaleFor_4_3 = 1.26f;
        /// <summary>
        /// Start at 1, so GetScale returns 1 before UpdateScale first runs.
        /// </summary>
        float scaleFactorText = 1;
        float scaleFactorVisual = 1;
    }
