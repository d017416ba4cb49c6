/*
 * Minigame whose progress is a value that player input pushes forward and that drifts to a snap
 * border once input stops. Input stores one frame's step, and LateUpdate adds it to an internal
 * raw value, optionally wraps and clamps it, and maps it to the public Value held in an optional
 * float binding. In frames without input, LateUpdate instead moves Value toward a border chosen
 * from snapBorders and sets the finish binding when that border is listed in finishSnapBorders.
 * Abort and Finished let the instruction handler end its wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;
using Object = UnityEngine.Object;

namespace TelroDex.Minigames
{
    public class ProgressingInteractionMinigame : AMinigame, IMinigame_ExplicitContext, IMinigame_Finishable
    {
        /// <summary>
        /// Range the raw value is clamped to: [-1,1], [0,1] or [-1,0].
        /// </summary>
        public enum AllowedInputDirection
        {
            Both,
            Positive,
            Negative,
        }

        /// <summary>
        /// How a negative raw value becomes Value: Absolut takes its magnitude and OneMinus counts
        /// back from 1, so raw -0.25 gives 0.25 or 0.75.
        /// </summary>
        public enum NegativeValueHandling
        {
            Absolut,
            OneMinus,
        }

        public enum SnapBorderSelectionType
        {
            Smallest,
            Nearest,
        }

        /// <summary>
        /// When set, the raw value wraps past ±1 instead of stopping there, e.g. 1.05 becomes 0.05
        /// and -1.2 becomes -0.2.
        /// </summary>
        public Boolean cycle;

        [Injected]
        private RootBinding<float> currentValueBinding;
        [SerializeField]
        private string currentValueBindingName;
        
        [Tooltip("when snapBorderType == Smallest it may also snap to higher border when within this Epsilon range")]
        [SerializeField]
        private Single smallestSnapBorderEpsilon = 0.1f;
        [Tooltip("Snap amount per second")]
        [SerializeField]
        private Single snapSpeed = 1.0f;

        [SerializeField]
        private AllowedInputDirection allowedInputValuesDirection;
        [SerializeField]
        private NegativeValueHandling valueCalculation;
        [Tooltip("Snap-Borders")]
        [SerializeField]
        private List<Single> snapBorders;
        [Tooltip("When snapped to any of those borders the finishRootBinding will be set to true")]
        [SerializeField]
        private List<Single> finishSnapBorders;
        
        [Tooltip("Multiplicator for InputValue. If digital-input i.e. button-press the InputValue is 1. When i.e. Crank-Input the InputValue is between 0 and 1")]
        [SerializeField]
        private Single inputMultiplier = 0.05f;
        [Tooltip("Where to snap to when no input given")]
        [SerializeField]
        private SnapBorderSelectionType snapBorderType;
        [Injected]
        private RootBinding<Boolean> onFinishPositionRootBinding;
        [SerializeField]
        private String onFinishPositionRootBindingName;

        /// <summary>
        /// Signed progress before mapping; its sign picks the branch in the Value setter.
        /// </summary>
        private Single              rawValue;
        /// <summary>
        /// Starts true so the first LateUpdate takes the input branch with a zero step instead of
        /// snapping.
        /// </summary>
        private Boolean             inputReceived = true;
        /// <summary>
        /// Step for the current frame only; LateUpdate resets it to zero.
        /// </summary>
        private Single              modifierValue = 0f;

        public Single Value
        {
            get
            {
                return this.currentValueBinding.IsBound
                    ? this.currentValueBinding.Data
                    : 0.0f;
            }
            // Writes the binding only when the value changes, then derives rawValue back from the
            // new value.
            set
            {
                if (Value != value)
                {
                    this.currentValueBinding.SetImmediate(value);
                }

                // A positive raw value, or zero outside Negative mode, takes the value directly;
                // the test uses the raw value from before this assignment.
                if ((this.rawValue > 0.0f)
                    || (this.rawValue == 0.0f && this.allowedInputValuesDirection != AllowedInputDirection.Negative))
                {
                    this.rawValue = value;
                    return;
                }

                // Otherwise the raw value is kept negative by inverting the LateUpdate mapping:
                // Absolut turns 0.3 into -0.3, and OneMinus turns 0.75 into -(1-0.75) = -0.25.
                switch (this.valueCalculation)
                {
                    case NegativeValueHandling.Absolut:
                        this.rawValue = -value;
                        return;
                    case NegativeValueHandling.OneMinus:
                        this.rawValue = -(1 - value);
                        return;
                }
            }
        }

        /// <summary>
        /// False while the finish binding is unbound; any Input call sets it back to false.
        /// </summary>
        public Boolean Finished => this.onFinishPositionRootBinding.IsBound && this.onFinishPositionRootBinding.Data;

        public Boolean Aborted { get; protected set; }

        /// <summary>
        /// Runs one snapping frame with no input before marking the minigame aborted, so the value
        /// takes one step toward a border and may reach the finish state first.
        /// </summary>
        public virtual void Abort()
        {
            inputReceived = false;
            LateUpdate();
            Aborted = true;
        }

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                GetService(out this.currentValueBinding, this.currentValueBindingName, logErrorWhenNotFound: false),
                GetService(out this.onFinishPositionRootBinding, this.onFinishPositionRootBindingName)
            );
            // Guarantees a border at 0 as the first entry of the list.
            if (!snapBorders.Contains(0))
                snapBorders.Insert(0, 0);
        }

        /// <summary>
        /// Disabling resets progress to zero and clears the finish flag.
        /// </summary>
        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            this.Value = 0;
            this.rawValue = 0.0f;
            this.onFinishPositionRootBinding.SetImmediate(false);
        }

        /// <summary>
        /// When the value binding changes, its data is pushed through the setter to resync
        /// rawValue.
        /// </summary>
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            if (HasChanged(currentValueBinding))
                this.Value = currentValueBinding.Data;
        }

        public override void StartMinigame()
        {
            base.StartMinigame();
            Aborted = false;
        }

        /// <summary>
        /// Example: a button sends 1.0, which with the default multiplier of 0.05 adds 0.05 in the
        /// next LateUpdate; a later call in the same frame overwrites the step instead of adding to
        /// it.
        /// </summary>
        public void Input(Single inputValue)
        {
            this.inputReceived = true;
            this.modifierValue = inputValue * this.inputMultiplier;
            this.onFinishPositionRootBinding.SetImmediate(false);
        }
        
        protected virtual void LateUpdate()
        {
            try
            {
                if (this.inputReceived)
                {
                    // Example with cycle off, Positive mode, raw 0.98 and a step of 0.05: the sum
                    // 1.03 is clamped to 1, and Value becomes 1.
                    this.rawValue += this.modifierValue;
                    if (cycle)
                        this.rawValue = Mathf.Sign(rawValue) * (Mathf.Abs(rawValue) % 1f);

                    switch (allowedInputValuesDirection)
                    {
                        case AllowedInputDirection.Both:
                            rawValue = Mathf.Clamp(rawValue, -1, 1);
                            break;
                        case AllowedInputDirection.Positive:
                            rawValue = Mathf.Clamp(rawValue, 0, 1);
                            break;
                        case AllowedInputDirection.Negative:
                            rawValue = Mathf.Clamp(rawValue, -1, 0);
                            break;
                    }

                    // Assigning Value here also runs the setter, which stores the mapped value
                    // back into rawValue.
                    switch (this.valueCalculation)
                    {
                        case NegativeValueHandling.Absolut:
                            Value = Mathf.Abs(rawValue);
                            return;
                        case NegativeValueHandling.OneMinus:
                            Value = (1 + rawValue) % 1;
                            return;
                    }
                }
                else
                {
                    Single snapToValue = 0;
                    switch (this.snapBorderType)
                    {
                        // Smallest takes the last border not above Value plus the epsilon, with
                        // borders in ascending order; e.g. with borders 0, 0.5, 1 and epsilon 0.1,
                        // Value 0.45 snaps to 0.5 and Value 0.3 snaps to 0.
                        case SnapBorderSelectionType.Smallest:
                        {
                            for (int i = 0; i < this.snapBorders.Count; ++i)
                            {
                                Single border = this.snapBorders[i];
                                if (Value + smallestSnapBorderEpsilon < border)
                                    break;
                                snapToValue = border;
                            }
                            break;
                        }
                        // Nearest picks the closer of the two borders around Value, with ties
                        // going to the upper one; e.g. 0.3 between 0 and 0.5 snaps to 0.5. If
                        // Value is above every border, the target stays 0.
                        case SnapBorderSelectionType.Nearest:
                        {
                            // cant handle negative values
                            Single lowerBorder = 0;
                            Single border = 0;
                            for (int i = 0; i < this.snapBorders.Count; ++i)
                            {
                                border = this.snapBorders[i];
                                if (Value <= border)
                                {
                                    if (Value - lowerBorder >= border - Value)
                                        snapToValue = border;
                                    else
                                        snapToValue = lowerBorder;
                                    break;
                                }
                                lowerBorder = border;
                            }
                            break;
                        }
                    }
                    // Moves at most snapSpeed per second, so several frames may pass before the
                    // target is reached.
                    Value = Mathf.MoveTowards(Value, snapToValue, snapSpeed * Time.deltaTime);
                    
                    // The finish flag is set as soon as the target is a finish border, before
                    // Value has arrived there.
                    if (finishSnapBorders.Contains(snapToValue))
                    {
                        this.onFinishPositionRootBinding.SetImmediate(true);
                    }
                }
            }
            finally
            {
                // Clearing here means input counts for one frame only, and a frame without Input
                // snaps.
                this.modifierValue = 0f;
                this.inputReceived = false;
            }
        }
    }
}
