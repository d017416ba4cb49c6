/*
 * Int binding that exposes how many skills the skill handler counts as unlocked.
 */
using ZALVETIA.Essentials;

namespace TelroDex {
    namespace Skills {
        public class SkillHandlerUnlockedSkillsAmountBinding : Binding<int> {
            [Injected]
            private SkillHandler skillHandler;
            
            protected override System.Collections.IEnumerable AwakeEx() {
                yield return WaitAll(
                    base.AwakeEx(),
                    GetService(out skillHandler)
                );
            }

            /// <summary>
            /// No value is cached in this class; each call asks the handler for the current count.
            /// </summary>
            protected override int GetData() {
                return skillHandler.SkillUnlockedCount();
            }
        }
    }
}
