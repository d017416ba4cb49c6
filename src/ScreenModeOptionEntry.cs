/*
 * A dropdown option for choosing the full-screen mode from a serialized list of modes with
 * localization keys. Options are rebuilt with localized labels when the localizer changes. The
 * selection follows the manager's mode when either service changes. Apply writes the chosen mode
 * to ResolutionManager.FullScreenMode, which rebuilds the resolution list and resizes the window.
 * The dropdown value is used as an index into screenModes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using TMPro;
using UnityEngine;

public class ScreenModeOptionEntry : AOptionEntry
{
	private TMP_Dropdown dropdown;

	[Injected] private Localizer localizer;
	[Injected] private ResolutionManager resolutionManager;

	/// <summary>
	/// The default order of modes, which can be replaced by serialized data; ApplyOption and
	/// SomethingToApply index this list with the dropdown value.
	/// </summary>
	[SerializeField]
	private List<ScreenModeEntry> screenModes = new List<ScreenModeEntry>()
	{
		new ScreenModeEntry(FullScreenMode.MaximizedWindow),
		new ScreenModeEntry(FullScreenMode.FullScreenWindow),
		new ScreenModeEntry(FullScreenMode.ExclusiveFullScreen),
	};

	[Serializable]
	private class ScreenModeEntry
	{ 
		[SerializeField]
		private FullScreenMode _screenMode;
		[SerializeField]
		private string _lokaKey;

		public FullScreenMode ScreenMode => _screenMode;
		public string LokaKey => _lokaKey;

		/// <summary>
		/// Only the mode is set in code; the localization key comes from serialized data.
		/// </summary>
		public ScreenModeEntry(FullScreenMode screenMode)
		{
			this._screenMode = screenMode;
		}
	}

	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out localizer), GetService(out resolutionManager));

		dropdown = GetComponentInChildren<TMP_Dropdown>();
		// Registered once here and removed in OnDestroyEx, so selections are tracked even while
		// the entry is disabled.
		dropdown.onValueChanged.AddListener(SelectionChanged);
	}

    protected override void OnDestroyEx()
    {
	    base.OnDestroyEx();
        dropdown.onValueChanged.RemoveListener(SelectionChanged);
    }

    private void SelectionChanged(int idx)
    {
        SetChanged();
    }

    protected override void OnServiceChanged()
    {
	    base.OnServiceChanged();

	    // Options are rebuilt only when the localizer changes, because the labels are localized
	    // text.
	    if (HasChanged(localizer))
	    {
		    dropdown.options.Clear();

		    for (int i = 0; i < screenModes.Count; i++)
		    {
			    var entry = screenModes[i];
			    // Exclusive full screen is offered only on the Windows player and editor.
			    if (entry.ScreenMode != FullScreenMode.ExclusiveFullScreen || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
				    dropdown.options.Add(new TMP_Dropdown.OptionData(Localizer.Text(entry.LokaKey)));
		    }

		    dropdown.value = screenModes.IndexOf(x => x.ScreenMode == resolutionManager.FullScreenMode);

		    dropdown.RefreshShownValue();
	    }

	    // The mode can change outside this entry, for example when the manager detects a change,
	    // so the selection is refreshed.
	    if (HasChanged(resolutionManager))
	    {
		    dropdown.value = screenModes.IndexOf(x => x.ScreenMode == resolutionManager.FullScreenMode);
		    dropdown.RefreshShownValue();
	    }
    }

    public override bool SomethingToApply()
	{
		return resolutionManager.FullScreenMode != screenModes[dropdown.value].ScreenMode;
	}

	protected override void ApplyOption()
	{
		// The setter ignores an unchanged mode and otherwise rebuilds the resolution list and
		// resizes the window.
		resolutionManager.FullScreenMode = screenModes[dropdown.value].ScreenMode;
	}

	protected override void CancelOption()
	{
		
	}

	protected override void SetValueFromProfile()
	{
		dropdown.value = screenModes.IndexOf(x => x.ScreenMode == resolutionManager.FullScreenMode);
		dropdown.RefreshShownValue();
	}
}
