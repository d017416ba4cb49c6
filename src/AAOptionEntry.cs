/*
 * Shows the anti-aliasing presets of AAOptionsManager in a dropdown whose item indices follow the
 * preset list order, so a dropdown index maps straight into AAPresets. Picking an item only marks
 * the entry changed, and ApplyOption hands the chosen preset to the manager, which stores it. A
 * change is pending whenever the dropdown index differs from the index of the manager's current
 * selection.
 */
using System.Collections;
using ZALVETIA.Essentials;
using TMPro;

public class AAOptionEntry : AOptionEntry
{
	TMP_Dropdown dropdown;

	[Injected]
	Localizer localizer;

	[Injected]
	AAOptionsManager aAOptionManager;

	protected override IEnumerable AwakeEx()
	{
		yield return WaitAll(
							base.AwakeEx(),
							GetService(out aAOptionManager, null, false, true, false),
							GetService(out localizer)
		);

		dropdown = GetComponentInChildren<TMP_Dropdown>();
		dropdown.onValueChanged.AddListener(SelectionChanged);
	}

	protected override void OnDestroyEx()
	{
		base.OnDestroyEx();
		dropdown.onValueChanged.RemoveListener(SelectionChanged);
	}

	protected override void OnServiceChanged()
	{
		base.OnServiceChanged();
		// Rebuilds the items each time the localizer changes so the labels follow the language.
		// IndexOf gives -1 if the current selection is not in the list.
		if (HasChanged(localizer))
		{
			dropdown.options.Clear();

			for (int i = 0; i < aAOptionManager.AAPresets.Count; i++)
			{
				string localizedString = Localizer.Text(aAOptionManager.AAPresets[i].presetDisplayNameLokaKey);

				TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData(localizedString);
				dropdown.options.Add(option);
			}

			dropdown.value = aAOptionManager.AAPresets.IndexOf(aAOptionManager.selectedAAPreset);
			dropdown.RefreshShownValue();
		}
	}

	private void SelectionChanged(int arg0)
	{
		SetChanged();
	}

	protected override void ApplyOption()
	{
		aAOptionManager.selectedAAPreset = aAOptionManager.AAPresets[dropdown.value];
	}

	protected override void CancelOption()
	{
		// no operation
	}

	protected override void SetValueFromProfile()
	{
		dropdown.value = aAOptionManager.AAPresets.IndexOf(aAOptionManager.selectedAAPreset);
		dropdown.RefreshShownValue();
	}

	public override bool SomethingToApply()
	{
		return aAOptionManager.AAPresets != null && aAOptionManager.AAPresets.IndexOf(aAOptionManager.selectedAAPreset) != dropdown.value;
	}
}
