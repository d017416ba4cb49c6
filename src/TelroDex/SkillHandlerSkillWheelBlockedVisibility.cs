/*
 * Shows its target whenever the skill handler reports the skill wheel as blocked in the scene,
 * re-checked on each service change.
 */
using ZALVETIA.Essentials;

namespace TelroDex {
    namespace Skills {
        public class SkillHandlerSkillWheelBlockedVisibility : Visibility<SkillHandler> {
            protected override void OnServiceChanged() {
                base.OnServiceChanged();
                SetVisible(Source.SkillWheelBlockedInScene());
            }
        }
    }
}
