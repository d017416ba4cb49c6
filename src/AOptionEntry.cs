/*
 * Base for one row of the options screen. It loads its value from the profile each time it is
 * enabled and answers the options manager's apply and cancel events. The subclass decides through
 * SomethingToApply whether anything is pending, and ApplyOption or CancelOption run only then.
 */
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using UnityEngine;

[CheatGuiExtendedComponentTitle]
public abstract class AOptionEntry : InitializationBehaviour
{
	[SerializeField] protected string _fieldNameLokaString;

	[CheatGuiDisplayable(false, true, true)]
	public bool SomethingToApply_
	{
		get { return SomethingToApply(); }
	}

	[Injected] protected OptionsManager optionsManager;

	[Injected] protected OptionsProfile optionsProfile;

	public string FieldNameLokaString
	{
		get { return _fieldNameLokaString; }
	}

	protected override IEnumerable AwakeEx()
	{
		yield return WaitAll(
							base.AwakeEx(),
							GetService(out optionsManager, null, false, true, false),
							GetService(out optionsProfile, null, false, true, false)
		);

		// Subscribed only after both services arrive; OnDestroyEx removes the same handlers.
		optionsManager.OnCancelOptions += OnCancelOptions;
		optionsManager.OnApplyOptions += OnApplyOptions;
	}

	protected override void OnDestroyEx()
	{
		base.OnDestroyEx();
		optionsManager.OnCancelOptions -= OnCancelOptions;
		optionsManager.OnApplyOptions -= OnApplyOptions;
	}

	protected abstract void ApplyOption();

	protected abstract void SetValueFromProfile();

	private void OnCancelOptions()
	{
		if (SomethingToApply())
		{
			CancelOption();
		}
	}

	private void OnApplyOptions()
	{
		if (SomethingToApply())
		{
			ApplyOption();
		}
	}

	protected override void OnEnableEx()
	{
		base.OnEnableEx();
		// Reloads on every enable, so a reopened screen shows the stored value rather than an
		// unapplied edit.
		SetValueFromProfile();
	}

	protected abstract void CancelOption();

	public abstract bool SomethingToApply();
}
