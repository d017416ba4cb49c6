/*
 * Shows the localized text for a serialized key, or an empty string when the key is null or
 * whitespace.
 */
using UnityEngine;

namespace ZALVETIA.Essentials {
  public class UIText_Localized : UIText<Localizer> {
    [SerializeField] protected string key;

    protected override string GetText() =>
      string.IsNullOrWhiteSpace(key)
                   ? ""
                   : Localizer.Text(key).Unescape();
  }
}
