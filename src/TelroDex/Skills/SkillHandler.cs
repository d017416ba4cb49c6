/*
 * Holds the current skill and its remaining charge in two named root bindings, and decides when a
 * skill may be cast. A skill counts as unlocked when the reward profile has its RewardRequirement.
 * Selection goes through SetCurrentSkill, which checks the unlock, resets the charge and fires the
 * ActiveSkillChanged instruction event; outside writes to the skill binding are routed back
 * through it via DataChanged. A charge of -1 means unlimited. Otherwise tick skills spend
 * UnitsPerTick per cast, and continuous skills drain one unit per second.
 */
using TelroDex.Unlockables;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.InstructionMachine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cursor = ZALVETIA.Essentials.CheatGui.Cursor;

namespace TelroDex.Skills
{
    public class SkillHandler : SingletonInitializationBehaviour<SkillHandler>
    {
        #region UNITY_FIELDS
        /// <summary>
        /// Scenes, matched by name against the active scene, where a scene swap within the same
        /// world clears the current skill.
        /// </summary>
        [SerializeField]
        List<SceneReference> skillWheelLockedScenes;
        #endregion

        #region INIT_FIELDS
        [Injected]
        SingleSceneHandler singleSceneHandler;
        /// <summary>
        /// Order matters, because the first unlocked entry becomes the default skill after a scene
        /// swap.
        /// </summary>
        [SerializeField]
        List<SkillConfig> allSkills;
        [Injected]
        RootBinding<SkillConfig> currentSkillRootBinding;
        [SerializeField]
        string currentSkillRootBindingName;
        [Injected]
        RootBinding<float> currentSkillChargeRootBinding;
        [SerializeField]
        string currentSkillChargeRootBindingName;

        [Injected]
        RootBinding<bool> skillCastPredicateErrorBinding;
        [SerializeField]
        string skillCastPredicateErrorBindingName;

        [Injected]
        RewardProfile rewardProfile;
        #endregion

        #region VAR
        /// <summary>
        /// Set while SetCurrentSkill writes the bindings, so that its own skill change is not fed
        /// back into it through DataChanged.
        /// </summary>
        bool skillChangeLock = false;

        /// <summary>
        /// Any handler can veto casting. With several handlers, only the last one's result counts,
        /// as with any multicast delegate.
        /// </summary>
        public event Predicate<SkillConfig> SkillCastPredicate;
        #endregion

        #region PROPERTIES
        public SkillConfig CurrentSkill { get { return currentSkillRootBinding.Data; } }

        public float SkillCharge { get { return currentSkillChargeRootBinding.Data; } }

        /// <summary>
        /// Example: a charge of 3 with UnitsPerTick 1 is available, and a charge of 0.5 is not. A
        /// charge of -1 always is, as long as a skill is bound.
        /// </summary>
        public bool SkillTickAvailable { get { return currentSkillRootBinding.IsBound && (SkillCharge == -1f || SkillCharge >= CurrentSkill.UnitsPerTick); } }
        #endregion

        #region INIT
        protected override System.Collections.IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(base.AwakeEx(),
                                                         GetService(out skillCastPredicateErrorBinding, skillCastPredicateErrorBindingName),
                                                         GetService(out rewardProfile),
                                                         GetService(out singleSceneHandler),
                                                         GetService(out currentSkillRootBinding, currentSkillRootBindingName),
                                                         GetService(out currentSkillChargeRootBinding, currentSkillChargeRootBindingName));
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            rewardProfile.RewardGathered += RewardProfile_RewardGathered;
            currentSkillRootBinding.DataChanged += CurrentSkillRootBinding_DataChanged;
            singleSceneHandler.SceneSwapComplete += SingleSceneHandler_SceneSwapComplete;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            rewardProfile.RewardGathered -= RewardProfile_RewardGathered;
            currentSkillRootBinding.DataChanged -= CurrentSkillRootBinding_DataChanged;
            singleSceneHandler.SceneSwapComplete -= SingleSceneHandler_SceneSwapComplete;
        }
        #endregion

        #region CALLBACKS
        private void SingleSceneHandler_SceneSwapComplete(bool succeeded, bool newWorld, string lastLevelScene)
        {
            // On a new world the locked-scene check is skipped, so a skill is kept or chosen even
            // if the scene is listed. FirstOrDefault gives null when no skill is unlocked, which
            // leaves the binding empty.
            if (!newWorld && SkillWheelBlockedInScene())
                currentSkillRootBinding.SetImmediate(null);
            else if (!currentSkillRootBinding.IsBound)
                currentSkillRootBinding.SetImmediate(allSkills.FirstOrDefault(x => IsSkillUnlocked(x)));

            SetChanged();
        }

        /// <summary>
        /// Any write to the skill binding from outside SetCurrentSkill is validated, and the new
        /// skill's charge is reset to its TotalCharge.
        /// </summary>
        private void CurrentSkillRootBinding_DataChanged(SkillConfig before, SkillConfig after)
        {
            if (!skillChangeLock)
                SetCurrentSkill(after);
        }

        private void RewardProfile_RewardGathered(string rewardId, bool gathered = true)
        {
            // Only rewards that unlock some skill raise SetChanged.
            if (allSkills.Any(x => x.RewardRequirement == rewardId))
                SetChanged();
        }
        #endregion

        #region FUNC
        public bool SkillWheelBlockedInScene()
        {
            return skillWheelLockedScenes.Any(x => x.SceneName == singleSceneHandler.ActiveSceneName);
        }

        public bool AnySkillUnlocked()
        {
            return allSkills.Any(x => IsSkillUnlocked(x));
        }

        public int SkillUnlockedCount()
        {
            return allSkills.Count(x => IsSkillUnlocked(x));
        }

        public SkillConfig GetSkillConfig(string id)
        {
            return allSkills.FirstOrDefault(x => x.Id == id);
        }

        public bool IsSkillUnlocked(SkillConfig config)
        {
            return rewardProfile.HasReward(config.RewardRequirement);
        }

        public void SetCurrentSkill(SkillConfig config)
        {
            SetCurrentSkill(config, -1f);
        }

        public bool CanSkillBeUsedInNavigate(bool showErrorOnPredicateFail)
        {
            if (CurrentSkill == null)
                return false;

            // A failing veto can turn on the error binding, which is only ever set to true here.
            if (SkillCastPredicate != null && !SkillCastPredicate(CurrentSkill))
            {
                if (showErrorOnPredicateFail)
                    skillCastPredicateErrorBinding.SetImmediate(true);

                return false;
            }

            if (!CurrentSkill.ContinousSkill)
                return SkillTickAvailable;

            // Continuous skills need any charge above zero, not a full tick.
            return SkillCharge == -1f || SkillCharge > 0f;
        }

        internal bool SkillContinousCast()
        {
            if (CurrentSkill == null)
                return false;

            if (!CurrentSkill.ContinousSkill)
                return false;

            float charge = SkillCharge;

            if (charge == -1f)
                return true;

            // Charge drains by frame time, so one unit lasts one second. With 0.01 left and a
            // 0.016 s frame, the charge clamps to 0 and the cast ends this frame.
            charge = Mathf.Max(0f, charge - Time.deltaTime);

            currentSkillChargeRootBinding.SetImmediate(charge);

            return charge > 0f;
        }

        internal bool TrySkillTickCast()
        {
            if (CurrentSkill == null)
                return false;

            if (CurrentSkill.ContinousSkill)
                return false;

            if (!SkillTickAvailable)
                return false;

            // SkillTickAvailable passes -1 through, so unlimited charge is skipped here and left
            // untouched.
            if (SkillCharge != -1f)
                currentSkillChargeRootBinding.SetImmediate(SkillCharge - CurrentSkill.UnitsPerTick);

            return true;
        }

        /// <summary>
        /// A charge of -1 here stands for the skill's TotalCharge.
        /// </summary>
        void SetCurrentSkill(SkillConfig config, float charge = -1f)
        {
            skillChangeLock = true;
            try
            {
                // Null clears the skill but leaves the charge binding at its last value.
                if (config == null)
                {
                    currentSkillRootBinding.SetImmediate(null);
                    return;
                }

                if (!IsSkillUnlocked(config))
                {
                    CSDebug.LogError("Tried to set skill which is not unlocked.", this);
                    currentSkillRootBinding.SetImmediate(null);
                    return;
                }

                if (charge == -1f)
                    charge = config.TotalCharge;

                // Charge is written before the skill, so anything reacting to the skill change
                // already reads the new charge.
                currentSkillChargeRootBinding.SetImmediate(charge);

                currentSkillRootBinding.SetImmediate(config);

                InstructionMachine.FireInstructionEvent("ActiveSkillChanged");
            }
            finally
            {
                // The lock is released on every exit path, including the early returns above.
                skillChangeLock = false;
            }
        }
        #endregion

        #region CHEAT_GUI
        [CheatGuiCustomContent]
        Cursor DrawGui(Cursor cursor, bool isRenderPass)
        {
            float space = CheatGui.ScaledPropertySpace;
            for (int i = 0; i < allSkills.Count; i++)
            {
                SkillConfig conf = allSkills[i];
                Rect r = cursor.Allocate(0f);
                // Each skill gets one row split into two equal halves separated by space. The
                // select button is on the left, and Unlock or Lock is on the right.
                r.width = (r.width - space) / 2f;
                if (CheatGui.Button(ref r, ref cursor, isRenderPass, conf.name))
                    SetCurrentSkill(conf);

                r.x += r.width + space;
                if (!rewardProfile.HasReward(conf.RewardRequirement))
                {
                    if (CheatGui.Button(ref r, ref cursor, isRenderPass, "Unlock"))
                    {
                        rewardProfile.Reward(conf.RewardRequirement);

                        // Unlocking also selects the skill when none is current.
                        if (!currentSkillRootBinding.IsBound)
                            SetCurrentSkill(conf);
                    }
                }
                else if (CheatGui.Button(ref r, ref cursor, isRenderPass, "Lock"))
                {
                    rewardProfile.DEBUGONLY_DeleteRewared(conf.RewardRequirement);

                    // After the reward is removed, the current skill is cleared if it no longer
                    // counts as unlocked. This is written straight to the binding rather than
                    // through SetCurrentSkill.
                    if (currentSkillRootBinding.IsBound)
                    {
                        if (!IsSkillUnlocked(currentSkillRootBinding.Data))
                            currentSkillRootBinding.SetImmediate(null);
                    }
                }
            }

            return cursor;
        }
        #endregion
    }
}
