/*
 * Holds one skill's data as a ScriptableObject asset: identity, reward requirement, charge in
 * ticks, UI sprite and colour, and timeline plus movement settings for its cast, continuous and
 * end phases.
 */
using UnityEngine;

namespace TelroDex.Skills
{
	public class SkillConfig : ScriptableObject
    {
        /// <summary>
        /// Names the PlayableDirector to play and the character movement modifier hooked in while
        /// it runs.
        /// </summary>
        [System.Serializable]
        public struct SkillCastSettings
        {
            [SerializeField] private string _timelineName;
            public string TimelineName => _timelineName;

            [SerializeField] private AFrictionCharacterController.AFrictionCharacterControllerSettingsModifier _characterMovementModifier;
            public AFrictionCharacterController.AFrictionCharacterControllerSettingsModifier CharacterMovementModifier => _characterMovementModifier;
        }

        [SerializeField] private string _id;
        public string Id => _id;

        [SerializeField] private string _rewardRequirement;
        public string RewardRequirement => _rewardRequirement;

        [Tooltip("Amount of full ticks. i.e uses of crush skill when fully charged. or jumps with hover board")]
        [SerializeField] public int _ticks;
        public int Ticks => _ticks;

        [Tooltip("Amount of one Tick. when no time-decay is necessary i.e. crush skill this can be just 1. When timed decay this should be the time per tick. i.e how long can I hover with 1 tick.")]
        [SerializeField] private float _unitsPerTick;
        public float UnitsPerTick => _unitsPerTick;
        /// <summary>
        /// For example 3 ticks of 1.5 units give 4.5; a skill with 1 unit per tick and 5 ticks
        /// gives 5.
        /// </summary>
        public float TotalCharge => Ticks * UnitsPerTick;

        [Tooltip("True: Skill will decay over time and. False: Skill will use one Tick and end immediately")]
        [SerializeField] private bool _continousSkill;
        public bool ContinousSkill => _continousSkill;

        [SerializeField] private Sprite _uISprite;
        public Sprite UISprite => _uISprite;

        [SerializeField] private Color _color;
        public Color Color => _color;

        /// <summary>
        /// Cast plays first for every skill, Continous repeats while a continuous skill is held,
        /// and EndContinous closes it; the end of that last timeline deactivates the skill.
        /// </summary>
        [SerializeField] private SkillCastSettings _castSettings;
        public SkillCastSettings CastSettings => _castSettings;

        [SerializeField] private SkillCastSettings _continousSettings;
        public SkillCastSettings ContinousSettings => _continousSettings;

        [SerializeField] private SkillCastSettings _endContinousSettings;
        public SkillCastSettings EndContinousSettings => _endContinousSettings;
    }
}
