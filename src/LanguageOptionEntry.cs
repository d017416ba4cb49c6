/*
 * Fills a TextMeshPro dropdown with the localizer's available languages and writes the user's pick
 * to LanguageSelector.SelectedLanguage. AwakeEx waits for the base setup and the localizer
 * service, then finds the dropdown and listens for selection changes. OnServiceChanged rebuilds
 * the options whenever the localizer reports a change, unless a selection is being written at that
 * moment. A selection is mapped back to a language id through languageMapping. The apply, cancel
 * and profile hooks are empty and SomethingToApply returns false, so the choice is written when it
 * is picked rather than on apply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class LanguageOptionEntry : AOptionEntry
{
	private TMP_Dropdown dropdown;
	private struct LangMapping
	{
		public Localizer.LanguageId locaId;
		public string shownText;
	}
	/// <summary>
	/// True only while SelectionChanged runs, so OnServiceChanged skips rebuilding the dropdown
	/// during that window.
	/// </summary>
	private bool changing;
	
	/// <summary>
	/// Pairs each shown label with its language id; the lookup is by text, so two languages with
	/// the same label resolve to the first one added.
	/// </summary>
	private List<LangMapping> languageMapping = new List<LangMapping>();

	[Injected]
	private ConfigurableLocalizer localizer;

	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(
			base.AwakeEx(),
			GetService(out localizer, null, false, true, true)
		);

		dropdown = GetComponentInChildren<TMP_Dropdown>();
		dropdown.onValueChanged.AddListener(SelectionChanged);
	}

	protected override void OnServiceChanged()
	{
		base.OnServiceChanged();

		if (HasChanged(this.localizer) && !changing)
		{
			dropdown.options.Clear();

			ConfigurableLocalizer.LanguageConfig[] availableLocalizations = this.localizer.AvailableLocalizations;

			TMP_Dropdown.OptionData selectedOption = null;

			for (int i = 0; i < availableLocalizations.Length; i++)
			{
				ConfigurableLocalizer.LanguageConfig langConfig = availableLocalizations[i];
				// The automatic language gets a trailing asterisk, so a name such as "English" is
				// shown as "English*".
				string text = langConfig.LocalizedLanguageName + ((langConfig.LanguageId == LanguageSelector.AutoLanguageId) ? "*" : "");
				languageMapping.Add(new LangMapping()
				{
					locaId = langConfig.LanguageId,
					shownText = text
				});
				TMP_Dropdown.OptionData newOption = new TMP_Dropdown.OptionData(text) { image = langConfig.Flag };
				dropdown.options.Add(newOption);
				if (langConfig.LanguageId == this.localizer.CurrentLanguage)
					selectedOption = newOption;
			}

			// If no entry matches the current language, selectedOption stays null and IndexOf
			// returns -1.
			dropdown.value = dropdown.options.IndexOf(selectedOption);
			dropdown.RefreshShownValue();
		}
	}

	protected override void OnDestroyEx()
	{
		base.OnDestroyEx();
		dropdown.onValueChanged.RemoveListener(SelectionChanged);
	}

	private void SelectionChanged(int v)
	{
		changing = true;

		// Reads the label at dropdown.value instead of using v; First throws
		// InvalidOperationException if no mapping has that label.
		LanguageSelector.SelectedLanguage = this.languageMapping.First(x => x.shownText == dropdown.options[dropdown.value].text).locaId;
		
		changing = false;
	}

	protected override void OnDisableEx()
	{
		base.OnDisableEx();
	}

	protected override void ApplyOption()
	{
	}

	protected override void CancelOption()
	{
	}

	protected override void SetValueFromProfile()
	{
	}

	public override bool SomethingToApply()
	{
		return false;
	}	
}
