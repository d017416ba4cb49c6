/*
 * Shows its target only when a skill is bound and that skill is flagged as continuous.
 */
using ZALVETIA.Essentials;

namespace TelroDex {
    namespace Skills {
        public class SelectedSkillIsContinousSkillVisibility : Visibility<IBinding<SkillConfig>> {
            protected override void OnServiceChanged() {
                base.OnServiceChanged();

                // The short-circuit keeps Data unread while nothing is bound.
                SetVisible(Source.IsBound && Source.Data.ContinousSkill);
            }
        }
    }
}
