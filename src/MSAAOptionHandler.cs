/*
 * Applies the saved MSAA level to the active URP asset when one exists, and otherwise to
 * QualitySettings.antiAliasing. Each write through the MSAA setter is also stored back in the
 * options profile. After setup it listens for profile changes to its own option key and for URP
 * instance changes, and applies the stored value once.
 */
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class MSAAOptionHandler : SingletonInitializationBehaviour<MSAAOptionHandler>
{
	[CheatGuiDisplayable(false, true, true)]
	public bool IsUsingSRP => QualitySettings.GetRenderPipelineAssetAt(QualitySettings.GetQualityLevel()) != null;
	[CheatGuiDisplayable(false, true, true)]
	public bool IsUsingURP => RuntimeURPInstanceHandler.RenderPipelineAsset != null;
	
	[CheatGuiDisplayable(true, true, true)]
	public int MSAA
	{
		get
		{
			if (IsUsingURP)
				return RuntimeURPInstanceHandler.RenderPipelineAsset.msaaSampleCount / 2 * 2;
			else
				return QualitySettings.antiAliasing;
		}

		set
		{
			if (IsUsingURP)
			{
				// This is the reverse of the getter's rounding, because a URP sample count of 0 is
				// stored as 1.
				if (value == 0)
					value = 1;

				RuntimeURPInstanceHandler.RenderPipelineAsset.msaaSampleCount = value;
			}
			else
			{
				QualitySettings.antiAliasing = value;
			}

			// Saving does not loop: SetStringOptionValue raises OptionChanged only when the text
			// differs. If 0 is stored under URP, the setter saves 1, which triggers one more
			// UpdateOption with 1, and that call changes nothing.
			this.optionsProfile.SetFloatOptionValue(this.savedOption_MSAALevel, value);
		}
	}
	
	[SerializeField] private SavedOptionConfig savedOption_MSAALevel;
	[Injected] private OptionsProfile optionsProfile;
	
	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(
			base.AwakeEx(),
			GetService(out optionsProfile, null, false, true, true)
		);

		this.optionsProfile.OptionChanged += OptionsProfile_OptionChanged;

		RuntimeURPInstanceHandler.OnRenderPipelineInstanceChanged += UpdateOption;
		
		this.UpdateOption();
	}

	protected override void OnDestroyEx()
	{
		base.OnDestroyEx();
		this.optionsProfile.OptionChanged -= OptionsProfile_OptionChanged;
		
		RuntimeURPInstanceHandler.OnRenderPipelineInstanceChanged -= UpdateOption;
	}
	
	private void OptionsProfile_OptionChanged(string option)
	{
		if(option != this.savedOption_MSAALevel.OptionKey)
			return;
		UpdateOption();
	}

	private void UpdateOption()
	{
		MSAA = optionsProfile.GetIntOptionValue(this.savedOption_MSAALevel);
	}
}
