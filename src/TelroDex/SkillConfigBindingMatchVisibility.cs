/*
 * Binding match visibility specialised for SkillConfig; all logic lives in BindingMatchVisibility.
 */
using ZALVETIA.Essentials;

namespace TelroDex {
    namespace Skills {
        public class SkillConfigBindingMatchVisibility : BindingMatchVisibility<SkillConfig> {
            
        }
    }
}
