/*
 * Component that keeps itself in the TutorialHighlightable registry while enabled, where the
 * tutorial arrow looks it up by object name.
 */
using ZALVETIA.Essentials;

namespace TelroDex {
    namespace UI {
        public class TutorialHighlightable : InitializationBehaviour {
            protected override void OnEnableEx() {
                base.OnEnableEx();
                Registry<TutorialHighlightable>.AddDistinct(this);
            }

            protected override void OnDisableEx() {
                base.OnDisableEx();
                Registry<TutorialHighlightable>.Remove(this);
            }
        }
    }
}
