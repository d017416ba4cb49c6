/*
 * Shows its target when the bound skill is unlocked in the skill handler.
 */
using ZALVETIA.Essentials;

namespace TelroDex {
    namespace Skills {
        public class SkillUnlockedVisibility : Visibility<SkillHandler, IBinding<SkillConfig>> {
            protected override void OnServiceChanged() {
                base.OnServiceChanged();
                // With no skill bound, the invert flag itself is passed as the visibility.
                if(!Source2.IsBound) {
                    SetVisible(invert);
                    return;
                }

                SetVisible(Source.IsSkillUnlocked(Source2.Data));
            }
        }
    }
}
