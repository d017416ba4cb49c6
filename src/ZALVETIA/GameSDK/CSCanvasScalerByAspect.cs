/*
 * Resizes a ScaleWithScreenSize canvas so its UI scale follows the screen aspect and a per-input
 * or per-option multiplier. AwakeEx gathers the services, caches the scaler's starting reference
 * resolution and rejects a non-float option. OnServiceChanged and changes to the chosen option
 * both lead to UpdateUIScale. UpdateUIScale works out a target scale and hands it to ScaleUI,
 * which rewrites the reference resolution along the axis the scaler mostly matches.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.PlayerInput;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZALVETIA.GameSDK
{
    [RequireComponent(typeof(CanvasScaler))]
    public class CSCanvasScalerByAspect : InitializationBehaviour
    {
        [SerializeField] CSCanvasScalerByAspectConfig config = default;
        /// <summary>
        /// Only a Float option is kept. AwakeEx clears any other type, so a null value here means
        /// the pointer type picks the multiplier.
        /// </summary>
        [SerializeField, Tooltip("If empty: multiplier value will be retrieved by pointerType.\nIf not empty: multiplier value will be retrieved from this context")] SavedOptionConfig customScaleMultiplierFloatOption = default;

        CanvasScaler canvasScaler = default;
        [Injected] ResolutionManager resolutionManager = default;
        [Injected] PointerTypeManager pointerTypeManager = default;
        /// <summary>
        /// Only fetched when a custom option is set; it stays null otherwise, and
        /// OnEnableEx/OnDisableEx then skip the subscription.
        /// </summary>
        [Injected] OptionsProfile optionsProfile = default;

        /// <summary>
        /// Every ScaleUI call starts from this cached value, so repeated rescaling never builds on
        /// a resolution it already changed.
        /// </summary>
        Vector2 initialCanvasScalerReferenceResolution;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(base.AwakeEx(),
                GetService(out resolutionManager),
                GetService(out pointerTypeManager),
                GetService(out CSCanvasScalerUIScaleOptionsHandler i));

            canvasScaler = GetComponent<CanvasScaler>();
            initialCanvasScalerReferenceResolution = canvasScaler.referenceResolution;

            if (customScaleMultiplierFloatOption != null && customScaleMultiplierFloatOption.DataType != SavedOptionConfig.OptionDataType.Float)
            {
                CSDebug.LogError("customScaleMultiplierFloatOption is not a float option. It will be ignored", customScaleMultiplierFloatOption);
                customScaleMultiplierFloatOption = null;
            }

            if (customScaleMultiplierFloatOption != null)
            {
                yield return GetService(out optionsProfile, logErrorWhenNotFound: false);
            }
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            if (optionsProfile != null)
            {
                optionsProfile.OptionChanged += OptionsProfile_OptionChanged;
            }
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            if (optionsProfile != null)
            {
                optionsProfile.OptionChanged -= OptionsProfile_OptionChanged;
            }
        }

        void OptionsProfile_OptionChanged(string option)
        {
            if (customScaleMultiplierFloatOption == null)
            {
                return;
            }
            if (customScaleMultiplierFloatOption.OptionKey != option)
            {
                return;
            }

            UpdateUIScale();
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            UpdateUIScale();
        }

        /// <summary>
        /// Any other scale mode ignores reference resolution, so nothing is done. The multiplier
        /// blends from config.MinScale toward the aspect curve value, and Mathf.Lerp clamps it to
        /// 0..1. For example, MinScale 0.8, curve value 1.2 and multiplier 0.5 give a scale of 1.0.
        /// </summary>
        void UpdateUIScale()
        {
            if (canvasScaler.uiScaleMode != CanvasScaler.ScaleMode.ScaleWithScreenSize)
            {
                return;
            }

            float uiScaleByAspect = config.UIScaleByAspect.Evaluate(resolutionManager.Aspect);

            float multiplier;
            if (customScaleMultiplierFloatOption != null)
            {
                multiplier = optionsProfile.GetFloatOptionValue(customScaleMultiplierFloatOption);
            }
            else
            {
                multiplier = pointerTypeManager.LastPointerType switch
                {
                    PointerTypeManager.PointerType.CONTROLLER => Config_GameSDK.ControllerUIScale,
                    PointerTypeManager.PointerType.MOUSE => Config_GameSDK.KeyboardUIScale,
                    PointerTypeManager.PointerType.TOUCH => Config_GameSDK.TouchUIScale,
                    _ => 1.0f,
                };
            }

            float scale = Mathf.Lerp(config.MinScale, uiScaleByAspect, multiplier);
            ScaleUI(scale);
        }


        /// <summary>
        /// Shrinks the reference size on the dominant match axis so the canvas draws larger. For
        /// example, with matchWidthOrHeight 1 and scale 2, matchHeight = (0.5 - 1) / 1 + 1 = 0.5,
        /// which halves the reference height. A scale of 1 always leaves the initial resolution as
        /// it is. The branch split keeps the divisor at 0.5 or more, so it is never zero.
        /// </summary>
        void ScaleUI(float scale)
        {
            if (canvasScaler.matchWidthOrHeight > 0.5f)
            {
                float matchHeight = (1 / scale - 1) / canvasScaler.matchWidthOrHeight + 1.0f;
                Vector2 referenceResolution = initialCanvasScalerReferenceResolution * new Vector2(1.0f, matchHeight);
                // Only writes and forces a canvas rebuild when the resolution really differs,
                // which keeps repeated updates cheap.
                if (canvasScaler.referenceResolution != referenceResolution)
                {
                    canvasScaler.referenceResolution = referenceResolution;

                    Canvas.ForceUpdateCanvases();
                }
            }
            else
            {
                float matchWidth = (1 / scale - 1) / (1.0f - canvasScaler.matchWidthOrHeight) + 1.0f;
                Vector2 referenceResolution = initialCanvasScalerReferenceResolution * new Vector2(matchWidth, 1.0f);
                if (canvasScaler.referenceResolution != referenceResolution)
                {
                    canvasScaler.referenceResolution = referenceResolution;

                    Canvas.ForceUpdateCanvases();
                }
            }
        }
    }
}
