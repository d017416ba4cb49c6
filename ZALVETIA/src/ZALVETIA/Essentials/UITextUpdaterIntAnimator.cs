/*
 * Animates a label from the number it shows now to each newly received integer over duration
 * seconds, shaping progress with curve and optionally inserting the number into a localized
 * template at {0}. Each new target resets the clock and starts from the current value, so
 * retargeting mid-animation stays continuous. A high frame rate request is held while the
 * animation runs. Input that is not an integer is logged and shown unchanged.
 */
using System.Collections;
using System.Globalization;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ZALVETIA.Essentials
{
    public class UITextUpdaterIntAnimator : AUITextUpdater
    {
        [SerializeField] private float duration = 1f;

        [SerializeField, Tooltip("x -> [0,1] normalized duration, y -> [0,1] interpolant")]
        AnimationCurve curve = new AnimationCurve
        {
            keys = new[]
            {
                new Keyframe(0, 0),
                new Keyframe(1, 1)
            },
            preWrapMode = WrapMode.ClampForever,
            postWrapMode = WrapMode.ClampForever
        };

        [SerializeField, Tooltip("Optional")]
        private string wildcardLokaKey;

        private string localizedWildcard;

        /// <summary>
        /// A new target restarts from the value displayed now; an equal value is ignored. Example:
        /// showing 40 on the way to 100, a new target of 50 animates from 40 to 50.
        /// </summary>
        private int DesiredValue
        {
            set
            {
                if (_desiredValue == value)
                    return;
                currentTime = 0;
                startValue = currentValue;
                _desiredValue = value;
                Updating = true;
                UpdateTextNow();
            }
            get => _desiredValue;
        }

        private int startValue;
        private int currentValue;
        private int _desiredValue;
        private float currentTime;

        bool _updating;

        private bool Updating
        {
            set
            {
                if (_updating == value)
                    return;

                _updating = value;
                if (value)
                {
                    FrameRateController.BeginRequestHighFPS();
                }
                else
                {
                    FrameRateController.EndRequestHighFPS();
                }
            }
            get => _updating;
        }

        protected override IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();

            if (!string.IsNullOrWhiteSpace(wildcardLokaKey))
            {
                yield return this.GetService(out Localizer l, null, false, true, true);
            }
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            if (!string.IsNullOrWhiteSpace(wildcardLokaKey))
                localizedWildcard = Localizer.Text(wildcardLokaKey);
            else
                localizedWildcard = null;
            UpdateTextNow();
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            currentTime = 0;
            currentValue = 0;
            // currentValue is zeroed first, so a pending target collapses to 0. Updating = false
            // then releases any frame-rate request the setter just took, and a re-enabled label
            // counts up from 0.
            DesiredValue = 0;
            startValue = 0;
            Updating = false;
        }

        protected override void UpdateText(string text)
        {
            // Parses with the invariant culture and integer style, so "1,000" or "2.5" fail; on
            // failure the raw text goes through the plain unescaped write.
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var val))
            {
                Debug.LogError($"[{nameof(UITextUpdaterIntAnimator)}] Unable to parse {StringHelper.Quoted(text)} to int!");
                HandleTextUpdate(uiText, text);
                return;
            }

            DesiredValue = val;
        }

        void Update()
        {
            if (!Updating)
                return;
            if (currentTime > duration)
            {
                Updating = false;
                return;
            }
            currentTime += Time.deltaTime;
            UpdateTextNow();
        }

        void UpdateTextNow()
        {
            // When factor reaches 1 the curve is bypassed, so the final frame shows exactly
            // DesiredValue. Example: start 0, target 100, duration 1, at 0.25 s on the default
            // linear curve this gives 25.
            var factor = Mathf.Clamp01(currentTime / duration);
            currentValue = Mathf.RoundToInt(Mathf.Lerp(startValue, DesiredValue, factor >= 1 ? 1 : curve.Evaluate(factor)));
            if (!uiText)
                return;
            if (string.IsNullOrWhiteSpace(localizedWildcard))
                uiText.text = currentValue.ToString();
            else
                uiText.text = localizedWildcard.Replace("{0}", currentValue.ToString());
        }
    }
}
