/*
 * Binding data button specialised for SkillConfig values; all behaviour comes from
 * SetBindingDataButton.
 */
using ZALVETIA.Essentials;

namespace TelroDex {
    namespace Skills {
        public class SetSkillBindingButton : SetBindingDataButton<SkillConfig> {

        }
    }
}
