/*
 * Turns a button into a hold-to-confirm control: a controller press or pointer down only sets
 * buttonDown, and Update then fills a float binding over longPressDuration seconds. When the fill
 * reaches 1, the base press fires once and the fill drops back to zero. PreventPointerClick is
 * kept true while the component is enabled and is lifted only around that base press.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class RewiredButton_LongPress : RewiredButton, IPointerDownHandler, IPointerUpHandler
    {
        [Injected] private RootBinding<float> fillAmountBinding;
        
        [SerializeField] private string fillAmountBindingName;

        [Injected]
        private CSButton csButton;

        private bool buttonDown;
        
        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out csButton), GetService(out fillAmountBinding, name: fillAmountBindingName));
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            
            buttonDown = false;
            csButton.PreventPointerClick = true;
        }

        /// <summary>
        /// Overridden so that a controller press only starts the hold; base._Pressed is called from
        /// Update once the fill completes.
        /// </summary>
        protected override void _Pressed(bool autoPerformed)
        {
            buttonDown = true;
        }

        protected override void _Released(bool autoPerformed)
        {
            buttonDown = false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            buttonDown = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            buttonDown = false;
        }

        void Update()
        {
            // When not performable, the fill keeps its current value rather than being reset.
            if (!Performable)
            {
                return;
            }

            if (buttonDown)
            {
                // Each frame adds deltaTime divided by the duration. With the default 2 seconds at
                // 60 fps, that is about 0.0083 per frame, so 1 is reached after about 120 frames.
                float fillAmount = fillAmountBinding.Data + Time.deltaTime / longPressDuration;
                if (fillAmount >= 1)
                {
                    csButton.PreventPointerClick = false;
                    base._Pressed(false);
                    csButton.PreventPointerClick = true;
                    fillAmountBinding.SetImmediate(0);
                    // Clearing the flag means a continued hold does not fire again; the fill
                    // restarts only with a new press.
                    buttonDown = false;
                }
                else
                {
                    fillAmountBinding.SetImmediate(fillAmount);
                }
            }
            else
            {
                // Letting go early drops all progress at once, so no partial fill carries into the
                // next hold.
                fillAmountBinding.SetImmediate(0);
            }
        }

        [SerializeField] private float longPressDuration = 2f;
    }
}
