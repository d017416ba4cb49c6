/*
 * Watches an intersection area and, when the configured skill is selected and used inside it,
 * marks the point of interest as triggered and plays its sequence. All decisions happen in
 * LateUpdate, gated each frame by a layer-state expression evaluated through the StateManager. The
 * trigger then fires at once, fires after a hold time builds up, or stays latched while a
 * countdown runs after entities leave. Progress and the triggered flag are published through root
 * bindings. For held continuous skills, the accumulated time is saved in the minigames profile
 * under a key built from the point of interest and its visible state, and restored whenever
 * services change.
 */
using System;
using System.Collections;
using TelroDex.Minigames;
using TelroDex.Skills;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.Essentials.Math;
using ZALVETIA.Essentials.States;
using UnityEngine;

namespace TelroDex
{
    [CheatGuiExtendedComponentTitle]
    public class PointOfInterestSkillTrigger : FixedRigidbodyIntersectionArea, IPointOfInterestTrigger
    {
        //---Private-Consts-and-Types------------------------//
        private enum TriggerTimeType
        {
            /// <summary>
            /// Hold time builds up only on frames where the matching skill is used inside the area,
            /// and the progress is kept between visits.
            /// </summary>
            AscendingWhileColliding,
            /// <summary>
            /// Latches as soon as the skill is used, then holds the triggered state until a
            /// countdown of triggerTime has run out after the area empties.
            /// </summary>
            DescendingWhenNotColliding
        }

        protected enum TriggerPredicateResult
        {
            Ok,
            BlockUntilExit,
            BlockUntilNextFrame
        }

        //---Private-Events---------------------------------//

        //---Inspector-Fields---------------------------//
        [SerializeField] private string skillInputDownBindingName = "SkillInputDownBinding";

        [SerializeField] private TriggerTimeType triggerTimeType;

        [SerializeField] [Tooltip("0: Trigger immediately, > 0 skill must be used for longer i.e water flowers for 4 sec.\nif skill is not continous this setting is ignored")]
        private float triggerTime;

        /// <summary>
        /// Logical expression over layer states; while it fails to parse or evaluates to false,
        /// LateUpdate does nothing, so timers neither rise nor fall.
        /// </summary>
        [TextArea]
        [SerializeField]
        private string triggerTimeUpdateCondition = "Diorama:Navigate";

        [Injected]
        private IBinding<SkillConfig> checkSkillConfigBinding;

        [SerializeField] private string checkSkillConfigBindingName;

        [Injected]
        private IBinding<SkillConfig> currentSelectedSkillBinding;

        [SerializeField] private string currentSelectedSkillBindingName;

        [Injected]
        private RootBinding<bool> triggeredBinding;

        [SerializeField] private string triggeredBindingName;

        [Injected]
        private RootBinding<float> currentTriggerTimeValueBinding;

        [SerializeField] private string currentTriggerTimeValueBindingName;

        [Injected]
        private RootBinding<float> currentTriggerTimeNormalizedValueBinding;

        [SerializeField] private string currentTriggerTimeNormalizedValueBindingName;

        [Injected]
        private PointOfInterestStateSequencePlayer poiSequencePlayer;

        [Injected]
        private MinigamesProfile minigamesProfile;

        [Injected]
        private PointOfInterestState poiState;

        [Injected]
        private StateManager stateManager;

        [Injected]
        private IBinding<bool> skillInputDownBinding;
        //---Private-Fields---------------------------------//

        //---Public-Events---------------------------------//
        public event Action TriggerStay;
        public event Action TriggerExit;

        //---Private-Properties-----------------------//
        private bool HasPersistentData => triggerTime > 0f && triggerTimeType == TriggerTimeType.AscendingWhileColliding && checkSkillConfigBinding.IsBound && checkSkillConfigBinding.Data.ContinousSkill;

        /// <summary>
        /// Joins the point of interest's name, an underscore and the current visible state index,
        /// e.g. a POI named Well in visible state 2 gives Well_2, so saved progress is separate for
        /// each visible state.
        /// </summary>
        private string PersistentDataKey => $"{poiSequencePlayer.GetComponent<PointOfInterest>().Name}_{poiState.CurrentStateConfig.VisibleState}";

        /// <summary>
        /// Null by default, so every frame that passes the skill checks may fire; subclasses return
        /// a check that can veto for a frame or latch until exit.
        /// </summary>
        protected virtual Func<TriggerPredicateResult> TriggerPredicate { get; }

        private float CurrentValue
        {
            get
            {
                // Reads as 0 while the value binding is unbound.
                if (!currentTriggerTimeValueBinding.IsBound)
                    return 0f;

                return currentTriggerTimeValueBinding.Data;
            }
            set
            {
                // Unchanged writes are dropped, so neither binding is republished and nothing is
                // resaved, e.g. when a descending timer is set to triggerTime again on every frame
                // that entities stay inside.
                if (CurrentValue == value)
                    return;

                currentTriggerTimeValueBinding.SetImmediate(value);
                // Normalized progress: with triggerTime 4 and value 1 it is 0.25 when ascending
                // and 0.75 when descending, clamped to 0..1 either way.
                currentTriggerTimeNormalizedValueBinding.SetImmediate(triggerTimeType == TriggerTimeType.AscendingWhileColliding
                                                                          ? Mathf.Clamp01(CurrentValue / triggerTime)
                                                                          : 1.0f - Mathf.Clamp01(CurrentValue / triggerTime));

                if (HasPersistentData)
                {
                    // Stored as the float's raw 4 bytes; OnServiceChanged reads them back with
                    // BitConverter.ToSingle.
                    var data = BitConverter.GetBytes(value);
                    minigamesProfile.SetPersistentMinigameData(PersistentDataKey, data);
                }
            }
        }

        private bool Triggered
        {
            get
            {
                if (!triggeredBinding.IsBound)
                    return false;

                return triggeredBinding.Data;
            }
            set
            {
                // Unchanged values are not re-sent, so listeners of the bound flag only see real
                // transitions.
                if (Triggered == value)
                    return;

                triggeredBinding.SetImmediate(value);
            }
        }

        //---Unity-Methods----------------------------//

        //---Base-Overrides---------------------------//

        //---Public-Methods---------------------------//

        //---Private-Methods--------------------------//

        //---Events-Handling-Methods------------------//

        //---CheatGui-Methods-------------------------//
        [CheatGuiInvokable(true, true)]
        private void ClearSavedData()
        {
            // Clears the saved bytes, then zeroes the value; if the value was non-zero and saving
            // is active, the setter at once stores a zero under the same key.
            minigamesProfile.SetPersistentMinigameData(PersistentDataKey, null);
            CurrentValue = 0f;
        }

        //---InitializationBehaviour-Methods----------// 
        protected override IEnumerable AwakeEx()
        {
            // Core services are awaited first because HasPersistentData, checked below, reads
            // checkSkillConfigBinding.
            yield return WaitAll(
                                 base.AwakeEx(),
                                 GetService(out skillInputDownBinding, skillInputDownBindingName),
                                 GetService(out stateManager),
                                 GetService(out checkSkillConfigBinding, checkSkillConfigBindingName),
                                 GetService(out triggeredBinding, triggeredBindingName),
                                 GetService(out currentSelectedSkillBinding, currentSelectedSkillBindingName),
                                 GetService(out poiSequencePlayer));
            // Timer bindings are fetched only when a hold time is configured.
            if (triggerTime > 0.0f)
                yield return WaitAll(
                                     GetService(out currentTriggerTimeValueBinding, currentTriggerTimeValueBindingName),
                                     GetService(out currentTriggerTimeNormalizedValueBinding, currentTriggerTimeNormalizedValueBindingName));

            // Profile and state are needed only for saving, and PersistentDataKey depends on both.
            if (HasPersistentData)
            {
                yield return WaitAll(
                                     GetService(out minigamesProfile),
                                     GetService(out poiState));
            }
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            // Each enable starts untriggered, and no TriggerExit is raised for this reset.
            Triggered = false;
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            // Restores saved progress on each service change, so the value follows the key of the
            // current visible state.
            if (HasPersistentData)
                try
                {
                    var key = PersistentDataKey;
                    var data = minigamesProfile.GetPersistentMinigameData(key);
                    // No saved data means no progress for this state.
                    if (data == null)
                        CurrentValue = 0f;
                    else
                    {
                        var value = BitConverter.ToSingle(data, 0);
                        CurrentValue = value;
                    }
                }
                catch (Exception)
                {
                    // Any failure, such as fewer than four stored bytes making ToSingle throw,
                    // resets progress to 0 instead of propagating.
                    CurrentValue = 0f;
                }
        }

        //---Private-Methods-------------------------------//

        //---Update-methods---------------------------//

        //---Other-methods-(sorted-by-region)---------//
        private void LateUpdate()
        {
            // A parse failure counts the same as a false result: the whole frame is skipped.
            if (!LogicalExpressionParser<LayerState>.EvaluateExpression(
                                                                        triggerTimeUpdateCondition,
                                                                        LayerState.LayerState_ParseFunction,
                                                                        LayerState_EvalFunction,
                                                                        out bool conditionResult))
                return;

            if (!conditionResult)
                return;

            if (Triggered)
            {
                if (!AnyEntityIntersecting)
                {
                    if (triggerTime > 0f && triggerTimeType == TriggerTimeType.DescendingWhenNotColliding)
                    {
                        // Counts down by frame time only on frames where the condition holds; with
                        // triggerTime 2 the release comes about two seconds after the last entity
                        // leaves, unless one re-enters first.
                        CurrentValue -= Time.deltaTime;
                        if (CurrentValue > 0f)
                            return;
                    }

                    Triggered = false;

                    // Also raised after a BlockUntilExit latch, even though TriggerStay never
                    // fired for it.
                    TriggerExit?.Invoke();
                }
                else
                {
                    if (triggerTime > 0f && triggerTimeType == TriggerTimeType.DescendingWhenNotColliding)
                    {
                        // Keeps the countdown full while anyone is still inside, so it starts only
                        // once the area empties.
                        CurrentValue = triggerTime;
                    }
                }
            }
            else
            {
                if (!AnyEntityIntersecting)
                    return;

                if (!currentSelectedSkillBinding.IsBound)
                    return;

                if (!checkSkillConfigBinding.IsBound)
                    return;

                if (currentSelectedSkillBinding.Data != checkSkillConfigBinding.Data)
                    return;

                // Continuous skills also need the skill input held this frame; other skills pass
                // on selection alone.
                if (currentSelectedSkillBinding.Data.ContinousSkill)
                    if (!skillInputDownBinding.Data)
                        return;

                // The predicate runs only after every skill check has passed.
                if (TriggerPredicate != null)
                    switch (TriggerPredicate())
                    {
                        // Latches without events or sequence, so nothing retries until entities
                        // leave and the release path runs.
                        case TriggerPredicateResult.BlockUntilExit:
                            Triggered = true;
                            return;
                        case TriggerPredicateResult.BlockUntilNextFrame:
                            // Nothing changes; all checks run again next frame.
                            return;
                    }

                // Exactly zero means fire on the first qualifying frame.
                if (triggerTime == 0.0f)
                {
                    Triggered = true;

                    TriggerStay?.Invoke();

                    poiSequencePlayer.PlaySequence();
                }
                else
                {
                    if (triggerTimeType == TriggerTimeType.AscendingWhileColliding)
                    {
                        // Progress is not reset on release, so a value already at triggerTime from
                        // a save or an earlier visit fires on the next qualifying frame.
                        CurrentValue += Time.deltaTime;

                        if (CurrentValue >= triggerTime)
                        {
                            Triggered = true;

                            TriggerStay?.Invoke();

                            poiSequencePlayer.PlaySequence();
                        }
                    }
                    else
                    {
                        // In descending mode the start only latches and fills the countdown;
                        // TriggerStay and the sequence are not invoked here.
                        Triggered = true;
                        CurrentValue = triggerTime;
                    }
                }
            }
        }

        /// <summary>
        /// Answers each layer-state operand of the expression by asking the StateManager, passing
        /// its error flag on to the parser.
        /// </summary>
        private LogicalExpressionEvalFunctionOutput LayerState_EvalFunction(LayerState arg) =>
            new LogicalExpressionEvalFunctionOutput()
            {
                retValue = stateManager.IsSet(arg, out var error),
                wasError = error
            };
    }
}
