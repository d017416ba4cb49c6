/*
 * Keeps the current skill and its charge in sync with this scene's serialized world data. Once its
 * services resolve, Awake fetches the serialized world for the world that owns this object's
 * scene. Enabling restores the saved skill by id and its remaining units into the root bindings,
 * and each OnServiceChanged writes the current skill id and charge back.
 */
using ZALVETIA.Essentials;
using System.Collections;
using UnityEngine;
using TelroDex.Unlockables;

namespace TelroDex.Skills
{
    public class SkillPersistentDataHandler : SingletonInitializationBehaviour<SkillPersistentDataHandler>
    {
        #region INIT_FIELDS
        [Injected]
        SkillHandler skillHandler;
        [Injected]
        WorldProfile worldProfile;
        [Injected]
        RootBinding<SkillConfig> currentSkillRootBinding;
        [SerializeField]
        string currentSkillRootBindingName;
        [Injected]
        RootBinding<float> currentSkillChargeRootBinding;
        [SerializeField]
        string currentSkillChargeRootBindingName;
        #endregion

        ProtoBufModel.SerializedWorld serializedWorld;

        #region INIT
        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(base.AwakeEx(),
                                                          GetService(out skillHandler),
                                                          GetService(out currentSkillRootBinding, currentSkillRootBindingName, false, true, true),
                                                          GetService(out currentSkillChargeRootBinding, currentSkillChargeRootBindingName, false, true, true),
                                                          GetService(out worldProfile));

            worldProfile.GetSerializedWorld(worldProfile.GetWorldByScene(gameObject.scene), out serializedWorld);
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            // An unknown or missing id gives null from GetSkillConfig, which leaves no skill
            // selected.
            currentSkillRootBinding.SetImmediate(skillHandler.GetSkillConfig(serializedWorld.selectedSkill));
            // Charge is restored after the skill, so if the skill change sets a fresh charge, the
            // saved units overwrite it.
            currentSkillChargeRootBinding.SetImmediate(serializedWorld.remainingSkillUnits);
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            if (!currentSkillRootBinding.IsBound)
            {
                // With no skill the id is cleared, but remainingSkillUnits keeps its old value.
                serializedWorld.selectedSkill = null;
                return;
            }

            string selectedSkill = currentSkillRootBinding.Data.Id;
            serializedWorld.selectedSkill = selectedSkill;
            // A blank id stores zero charge.
            serializedWorld.remainingSkillUnits = string.IsNullOrWhiteSpace(selectedSkill) ? 0f : currentSkillChargeRootBinding.Data;
        }
        #endregion
    }
}
