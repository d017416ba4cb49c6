/*
 * Works like the localized text component, but replaces every "{0}" with a fixed serialized
 * string, so "Level {0}" with "3" becomes "Level 3".
 */
using UnityEngine;

namespace ZALVETIA.Essentials {
  public class UIText_Localized_StaticToken : UIText_Localized {
    [SerializeField] protected string tokenReplacement;

    protected override string GetText() =>
      string.IsNullOrWhiteSpace(key)
                   ? ""
                   : Localizer.Text(key)
                              .Unescape()
                              .Replace("{0}",
                                       tokenReplacement);
  }
}
