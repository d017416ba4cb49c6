/*
 * Exposes a bound source string as localized text through Localizer.Text, and returns an empty
 * string while the source is unbound.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public class StringToLocalizedStringBinding : BindingToBinding<string, string>
    {
        [SerializeField]
        [Tooltip("Debug Only && localize == true: Automatically localize when text starts with \"LC_\" otherwise use plain text.")]
        private bool debug_autoLocalize = true;

        protected override string GetData()
        {
            if (!Source.IsBound)
            {
                return "";
            }

            var data = Source.Data;

            // Strings without the localizable prefix pass through unchanged only in debug builds
            // with the flag on; otherwise every string is localized.
            if (Config_Essentials.DebugBuild && debug_autoLocalize)
            {
                var startsWithLC = data.StartsWithFast(Localizer.LocalizableStringStart);

                if (!startsWithLC)
                {
                    return data;
                }
            }

            return Localizer.Text(data);
        }
    }
}
