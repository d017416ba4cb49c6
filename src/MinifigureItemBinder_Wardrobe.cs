using System.Collections;
using TelroDex.Wardrobe;
using ZALVETIA.Essentials;
using UnityEngine;

/// <summary>
/// Binder that lets the wardrobe fill its slots from the equipped or previewed items.
/// </summary>
public class MinifigureItemBinder_Wardrobe : MinifigureItemBinder
{
	#region Injected References
	[Injected]
	private MinifigureWardrobe wardrobe;
	#endregion
	
	//If you want to bind the preview wardrobeitem and not the equipped one, then set bindPreview to true.
	[SerializeField]
	private bool bindPreview;

	#region Unity Messages

	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(
			base.AwakeEx(),
			GetService(out wardrobe, null, false, true, true)
		);
	}

	protected override void OnServiceChanged()
	{
		base.OnServiceChanged();
		// Runs on every service change so the figure follows the wardrobe again.
		wardrobe.EquipMinifigure(this, bindPreview);
	}
	#endregion
}
