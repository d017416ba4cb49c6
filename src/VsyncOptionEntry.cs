/*
 * Dropdown for the vsync option. Each entry maps to a stored VSync value: -1 for an unlimited
 * frame rate, or a divisor 1, 2 or 4 of the display refresh rate. The list is rebuilt whenever the
 * localizer service changes, and mapping translates between stored values and dropdown indices in
 * both directions. A selection only marks a change; ApplyOption writes it to VsyncOptionHandler,
 * cancel does nothing, and SetValueFromProfile selects the entry for the stored value again.
 */
using ZALVETIA.Essentials;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VsyncOptionEntry : AOptionEntry
{
    private TMP_Dropdown dropdown = default;

    [Injected]
    private Localizer localizer = default;

    /// <summary>
    /// All bits are set by default, so every platform offers the unlimited entry unless the mask is
    /// narrowed.
    /// </summary>
    [SerializeField]
    PlatformHelper.PlatformFlags allowUnlimitedFpsPlatforms = (PlatformHelper.PlatformFlags)(-1);

    [SerializeField]
    private GenericDictionary<PlatformHelper.Platform, Vector2Int> minMaxFpsSettingsOverrides = default;

    [SerializeField]
    private string unlimitedFPSEntryLokaKey = "LC_OFF";

    [SerializeField]
    private string displayRefreshRateLokaKey = "LC_Options_Displaybased";

    [SerializeField, Tooltip("{0} text, {1} refresh-rate numeric")]
    private string displayRefreshRatePattern = "{0} ({1})";
    /// <summary>
    /// x is the lowest frame rate listed and y the highest; a per-platform override replaces both.
    /// </summary>
    [SerializeField]
    private Vector2Int defaultMinMaxFpsSettings = new Vector2Int(20, 999);

    [Injected]
    private VsyncOptionHandler vSyncOptionHandler = default;

    /// <summary>
    /// Key is the stored VSync value and Value the dropdown index; entries are added in list order,
    /// so the indices run 0, 1, 2 and so on.
    /// </summary>
    private List<KeyValuePair<int, int>> mapping = new List<KeyValuePair<int, int>>();

    protected override IEnumerable AwakeEx()
    {
        yield return InitializationBehaviour.WaitAll(
            base.AwakeEx(),
            GetService(out vSyncOptionHandler),
            GetService(out localizer)
        );
        dropdown = GetComponentInChildren<TMP_Dropdown>();
        dropdown.onValueChanged.AddListener(SelectionChanged);
    }

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();

        if (HasChanged(localizer))
        {
            dropdown.options.Clear(); mapping.Clear();
            List<string> options = new List<string>();
            int counter = 0;
            if (PlatformHelper.HasPlatformFlag(allowUnlimitedFpsPlatforms, PlatformHelper.GetPlatform()))
            {
                options.Add(Localizer.Text(unlimitedFPSEntryLokaKey));
                mapping.Add(new KeyValuePair<int, int>(-1, counter++));
            }

            float nativeRefreshRate = Screen.currentResolution.refreshRate;
            float setRefreshRate = nativeRefreshRate;
            if (!(minMaxFpsSettingsOverrides.TryGetValue(PlatformHelper.GetPlatform(), out Vector2Int minMaxFpsSettings)))
            {
                minMaxFpsSettings = defaultMinMaxFpsSettings;
            }
            // A display rate below the minimum is replaced by 60 for the first entry only; later
            // entries divide the native rate again. For example, a reported rate of 0 gives a
            // single plain "60" entry mapped to divisor 1, after which 0 is below the minimum and
            // ends the loop.
            if (setRefreshRate < minMaxFpsSettings.x)
            {
                setRefreshRate = 60;
            }
            int divisor = 1;
            // Trace with the defaults 20..999: a 144 Hz display gives the labelled 144 entry, then
            // 72 and 36, and divisor 8 ends the loop. A 60 Hz display gives 60 and 30, and stops
            // because 15 is below 20.
            do
            {
                // Rates above the maximum are skipped but still advance the divisor, so they use
                // no index.
                if (setRefreshRate <= minMaxFpsSettings.y)
                {
                 
                    // Only the undivided native rate gets the localized label; {0} and {1} are
                    // filled by plain string replacement, not string.Format.
                    if (setRefreshRate == nativeRefreshRate)
                    {
                        string textName = displayRefreshRatePattern.Replace("{0}", Localizer.Text(displayRefreshRateLokaKey));
                        textName = textName.Replace("{1}", setRefreshRate.ToString("0.##", CultureInfo.InvariantCulture));
                        options.Add(textName);
                    }
                    else
                    {
                        options.Add(setRefreshRate.ToString("0.##", CultureInfo.InvariantCulture));
                    }
                    mapping.Add(new KeyValuePair<int, int>(divisor, counter ++));
                }
                divisor *= 2;
                setRefreshRate = nativeRefreshRate / divisor;
                
                
            } while (!(setRefreshRate < minMaxFpsSettings.x || divisor > 4));

            for (int i = 0; i < options.Count; i++)
            {
                dropdown.options.Add(new TMP_Dropdown.OptionData(options[i]));
            }

            int setVSync = vSyncOptionHandler.VSync;
            // A stored value with no entry, such as -1 on a platform without the unlimited option,
            // selects index 0.
            int val = mapping.Any(x => x.Key == setVSync) ? mapping.First(x => x.Key == setVSync).Value : 0;
            dropdown.value = val;
            dropdown.RefreshShownValue();
        }
    }

    protected override void OnDestroyEx()
    {
        base.OnDestroyEx();
        dropdown.onValueChanged.RemoveListener(SelectionChanged);
    }

    private void SelectionChanged(int arg0)
    {
        SetChanged();
    }

    

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
    }

    protected override void ApplyOption()
    {
        // Reverse lookup from dropdown index to VSync value; an index missing from mapping yields
        // 0.
        int vSyncValue = mapping.Any(x => x.Value == dropdown.value) ? mapping.First(x => x.Value == dropdown.value).Key : 0;
        vSyncOptionHandler.VSync = vSyncValue;
    }

    protected override void CancelOption()
    {
        
    }

    protected override void SetValueFromProfile()
    {
        int setVSync = vSyncOptionHandler.VSync;
        int val = mapping.Any(x => x.Key == setVSync) ? mapping.First(x => x.Key == setVSync).Value : 0;
        dropdown.value = val;
        dropdown.RefreshShownValue();
    }

    public override bool SomethingToApply()
    {
        int vSyncValue = mapping.Any(x => x.Value == dropdown.value) ? mapping.First(x => x.Value == dropdown.value).Key : 0;
        // Uses the same lookup as ApplyOption, so a change is pending exactly when applying would
        // alter the stored value.
        return !(vSyncOptionHandler.VSync == vSyncValue);
    }
}
