/*
 * Runs the current skill each frame as a small state machine driven by a boolean input binding and
 * the StateManager. While the skill is inactive it gates the press, asks SkillHandler whether the
 * skill may be used, checks a layer-state expression, then plays the skill's cast timeline and
 * sets the active state. While active it waits for the current PlayableDirector to reach its
 * duration. A non-continuous skill then ends, while a continuous one switches to its continuous
 * timeline and drains charge until input is released or charge runs out, then plays its end
 * timeline. Every started timeline also hooks its settings' movement modifier into the selected
 * minifigure's character controller.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Dependency;
using ZALVETIA.Essentials.States;
using System.Collections;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace TelroDex.Skills
{
    public class SkillCastHandler : SingletonInitializationBehaviour<SkillCastHandler>
    {
        /// <summary>
        /// Both states name the SkillActive layer with different values; CurrentSkillActive tests
        /// only the first, so setting the second is what returns Update to its idle branch.
        /// </summary>
        [SerializeField] private ZALVETIA.Essentials.States.LayerState skillActiveState = new ZALVETIA.Essentials.States.LayerState("SkillActive", "1");
        [SerializeField] private ZALVETIA.Essentials.States.LayerState skillInactiveState = new ZALVETIA.Essentials.States.LayerState("SkillActive", "0");
        /// <summary>
        /// When false, Update returns before any other work while a sequence is playing, so no cast
        /// starts, no finished timeline is handled and no charge drains until the sequence stops.
        /// </summary>
        [SerializeField] private bool drainSkillDuringSequence = true;

        public bool CurrentSkillActive => stateManager.IsSet(skillActiveState);

        [Injected] private SelectedMinifigureBinding selectedMinifigureBinding;
        [Injected] private SkillHandler skillHandler;
        [Injected] private RootBinding<bool> skillInputBinding;
        [SerializeField] private string skillInputBindingName;
        [Injected] private IBinding<bool> sequenceDuringSkillUseBinding;
        [SerializeField] private string sequenceDuringSkillUseBindingName;
        [Injected] private StateManager stateManager;
        /// <summary>
        /// Checked only before a cast starts; an expression that fails to parse blocks the cast
        /// just like one that evaluates to false.
        /// </summary>
        [SerializeField, TextArea, Tooltip("Expression that defines the visibility depending on the states/layers e.g. LayerName:StateName & LayerName2:StateName2")]
        private string stateCondition;

        private AFrictionCharacterController minifigureCharacterController;
        private SkillConfig.SkillCastSettings movementModifier;
        private PlayableDirector currentPlayableDirector;
        /// <summary>
        /// Set when input is released with no active skill, and cleared once a cast attempt passes
        /// every check, so a held input casts a non-continuous skill only once per press.
        /// </summary>
        bool mayCastNonContinousSkill;
        /// <summary>
        /// Set when SkillHandler refuses the skill and cleared on release; it is passed negated, so
        /// only the first check of a press gets true.
        /// </summary>
        bool skillPredicateFailed;

        /// <summary>
        /// Handler added to the controller's settingsModifier; it returns the modifier of whatever
        /// settings StartCastSkill most recently hooked in.
        /// </summary>
        public AFrictionCharacterController.AFrictionCharacterControllerSettingsModifier	MinifigureCharacterController_settingsModifier()
        {
            return movementModifier.CharacterMovementModifier;
        }
        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                GetService(out selectedMinifigureBinding, registerOnChange: true),
                GetService(out stateManager),
                GetService(out skillHandler),
                GetService(out sequenceDuringSkillUseBinding, sequenceDuringSkillUseBindingName),
                GetService(out skillInputBinding, skillInputBindingName));
        }
        /// <summary>
        /// Caches the selected minifigure's character controller; while the binding is unbound the
        /// previously cached controller is kept.
        /// </summary>
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            if (!selectedMinifigureBinding.IsBound)
            {
                return;
            }
            minifigureCharacterController = selectedMinifigureBinding.Data.GetComponent<AFrictionCharacterController>();
        }

        /// <summary>
        /// Each successful StartCastSkill adds one subscription here, and Update removes one when a
        /// timeline finishes or is cut short.
        /// </summary>
        private void HookMovementFunctionsIn(SkillConfig.SkillCastSettings settings)
        {
            movementModifier = settings;
            minifigureCharacterController.settingsModifier += MinifigureCharacterController_settingsModifier;
        }
        private void HookMovementFunctionsOut()
        {
            minifigureCharacterController.settingsModifier -= MinifigureCharacterController_settingsModifier;
        }

        private void Update()
        {
            var input = skillInputBinding.Data;
            var skillConfig = skillHandler.CurrentSkill;
            // Without a current skill nothing runs, and the press-gating flags are not reset
            // either.
            if (skillConfig.IsNull())
            {
                return;
            }
            // An unbound sequence binding counts as no sequence playing.
            var sequenceIsPlaying = sequenceDuringSkillUseBinding.IsBound && sequenceDuringSkillUseBinding.Data;

            if (sequenceIsPlaying)
            {
                if (!drainSkillDuringSequence)
                {
                    return;
                }
            }
            if (!CurrentSkillActive)
            {
                // Releasing input re-arms a non-continuous cast and makes the next predicate check
                // a first one again.
                if(!input)
                {
                    mayCastNonContinousSkill = true;
                    skillPredicateFailed = false;

                    return;
                }
                // Continuous skills skip the one-press gate, so holding input restarts one on the
                // frame after it ends.
                if (!skillConfig.ContinousSkill)
                {
                    if (!mayCastNonContinousSkill)
                    {
                        return;
                    }
                }

                if(!skillHandler.CanSkillBeUsedInNavigate(!skillPredicateFailed))
                {
                    skillPredicateFailed = true;
                    return;
                }

                // A parse failure and a false result both skip the cast without touching the
                // flags, so the check repeats every frame the input stays held.
                if (!LogicalExpressionParser<ZALVETIA.Essentials.States.LayerState>.EvaluateExpression(stateCondition, ZALVETIA.Essentials.States.LayerState.LayerState_ParseFunction, LayerState_EvalFunction, out var evaluationResult))
                {
                    return;
                }
                if (!evaluationResult)
                {
                    return;
                }

                // Cleared before the tick is spent, so after a failed tick or timeline start a
                // non-continuous skill still needs a new press.
                mayCastNonContinousSkill = false;
                if (!skillConfig.ContinousSkill)
                {
                    // Non-continuous skills pay one tick up front; continuous skills pay through
                    // SkillContinousCast while active.
                    if (!skillHandler.TrySkillTickCast())
                    {
                        return;
                    }
                }
                
                if (!StartCastSkill(skillConfig.CastSettings))
                {
                    return;
                }
                // Setting the active state moves the following frames into the running branch
                // below.
                stateManager.Set(skillActiveState, false);
                DependencySynchronizer.RunQueue();
                return;
            }
            if (currentPlayableDirector == null)
            {
                return;
            }
            // Looping timelines never finish by time, so they are left only through the stop check
            // below.
            if (currentPlayableDirector.extrapolationMode != DirectorWrapMode.Loop)
            {
                if (currentPlayableDirector.time < currentPlayableDirector.duration)
                {
                    return;
                }

                // Finished timeline: unhook its movement modifier and rewind it before deciding
                // what follows.
                HookMovementFunctionsOut();
                currentPlayableDirector.Stop();
                currentPlayableDirector.time = 0;

                try
                {
                    // A non-continuous skill ends after its cast timeline, a continuous one after
                    // its end timeline. The finally clears the director in every case, so when a
                    // continuous skill's cast timeline finishes with input held, the code below
                    // finds no director and starts the continuous timeline.
                    if (!skillConfig.ContinousSkill || currentPlayableDirector.name == skillConfig.EndContinousSettings.TimelineName)
                    {
                        stateManager.Set(skillInactiveState, false);
                        return;
                    }
                }
                finally
                {
                    currentPlayableDirector = null;
                }
            }
            // A continuous skill keeps running without input while a sequence plays.
            var shouldStopContinousSkill = !skillInputBinding.Data && !sequenceIsPlaying;
            if (!shouldStopContinousSkill)
            {
                // No director here means the cast or a non-looping continuous timeline just
                // finished, so the continuous timeline is started, or the skill ends if it cannot
                // be found.
                if (currentPlayableDirector == null)
                {
                    if (!StartCastSkill(skillConfig.ContinousSettings))
                    {
                        stateManager.Set(skillInactiveState, false);
                        return;
                    }
                }
                // Running out of charge during a sequence does not stop the skill; it stops on a
                // later frame once no sequence is playing.
                if (!sequenceIsPlaying || drainSkillDuringSequence)
                {
                    //Skill still remains
                    if (!skillHandler.SkillContinousCast())
                    {
                        //Skill has no remaining
                        shouldStopContinousSkill = !sequenceIsPlaying;
                    }
                }
            }
            // Cuts the running timeline, unhooks it and plays the end timeline; when that timeline
            // finishes, the check above sets the inactive state.
            if(shouldStopContinousSkill)
            {
                if (currentPlayableDirector != null)
                {
                    currentPlayableDirector.Stop();
                    currentPlayableDirector.time = 0;
                }
                HookMovementFunctionsOut();
                if (!StartCastSkill(skillConfig.EndContinousSettings))
                {
                    stateManager.Set(skillInactiveState, false);
                    return;
                }
            }
        }

        /// <summary>
        /// Picks the first registered PlayableDirector whose name equals the timeline name,
        /// restarts it from zero and hooks in the settings' movement modifier. On a blank name it
        /// logs and returns false with the director unchanged; when no director matches, the field
        /// is left null.
        /// </summary>
        private bool StartCastSkill(SkillConfig.SkillCastSettings settings)
        {
            var timelineName = settings.TimelineName;
            if (string.IsNullOrWhiteSpace(timelineName))
            {
                CSDebug.LogError("Cant start skill with settings because timeline name is invalid!");
                return false;
            }
            currentPlayableDirector = Registry<PlayableDirector>.Elements.FirstOrDefault(x => x.name == settings.TimelineName);
            if (currentPlayableDirector == null)
            {
                CSDebug.LogError($"PlayableDirector with name {timelineName.Quoted()} not found.");
                return false;
            }
            currentPlayableDirector.Stop();
            currentPlayableDirector.time = 0;
            currentPlayableDirector.Play();
            HookMovementFunctionsIn(settings);
            return true;
        }

        /// <summary>
        /// Adapter for the expression parser: reports whether the StateManager has the state set
        /// and whether that lookup errored.
        /// </summary>
        private LogicalExpressionEvalFunctionOutput LayerState_EvalFunction(ZALVETIA.Essentials.States.LayerState arg)
        {
            return new LogicalExpressionEvalFunctionOutput() { retValue = stateManager.IsSet(arg, out var wasError), wasError = wasError };
        }
    }
}
