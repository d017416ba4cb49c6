/*
 * Exposes one wardrobe item of a drawer as a binding and turns writes into wardrobe calls. A write
 * previews or equips the item through the injected wardrobe. The binding's own value is then
 * recomputed from the drawer binding, which is found by drawerBindingName, and not taken from the
 * written data. The value is also refreshed whenever the services change.
 */
using System.Collections;
using TelroDex.Wardrobe;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Serialization;

public class WardrobeDrawerItemRebinding : RootBinding<MinifigureWardrobe_Item>
{

	public enum BindingType
	{
		Equipped,
		Previewed,
	}
	
	#region Exposed in Inspector

	[SerializeField]
	private BindingType bindingType = BindingType.Previewed;
	
	
	#endregion
	
	[Injected]
	private IBinding<MinifigureWardrobe_Drawer> drawerBinding;
	[SerializeField]
	private string drawerBindingName;
	
	[Injected]
	private MinifigureWardrobe wardrobe;
	
	#region Unity Messages

	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(
			base.AwakeEx(),
			GetService(out wardrobe, null, false, true, true),
			GetService(out drawerBinding, drawerBindingName, false, true, true));
	}

	protected override void OnServiceChanged()
	{
		base.OnServiceChanged();
		UpdateBaseBinding();
	}
	#endregion
	

	#region Methods


	public override void SetImmediate(MinifigureWardrobe_Item data)
	{
		switch (bindingType)
		{
			case BindingType.Equipped:
				// Only equipable items can be written in Equipped mode; null also fails this test,
				// so it is logged too.
				if (data is MinifigureWardrobe_Item_Equipable == false)
				{
					CSDebug.LogError($"Setting Equipped binding is not allowed!");
					return;
				}
					
				// Equipping is done as a preview followed by ApplyModifications.
				wardrobe.PreviewItem(data);
				wardrobe.ApplyModifications();
				UpdateBaseBinding();
				break;
			case BindingType.Previewed:
				if (data == null)
				{
					wardrobe.ResetPreview();
				}
				else
				{
					wardrobe.PreviewItem(data);
				}
				UpdateBaseBinding();
				break;
		}
	}
	
	private void UpdateBaseBinding()
	{
		// An unbound drawer clears the value.
		if (!drawerBinding.IsBound)
		{
			base.SetImmediate(null);
		}
		else
		{
			// Equipped mode always shows the drawer's equipped item, while Previewed mode shows
			// the preview when one exists and otherwise falls back to the equipped item.
			if (bindingType == BindingType.Equipped)
			{
				base.SetImmediate(drawerBinding.Data.CurrentMinifigureWardrobeItem);
			}
			else
			{
				if (drawerBinding.Data.CurrentMinifigureWardrobeItemPreview != null)
				{
					base.SetImmediate(drawerBinding.Data.CurrentMinifigureWardrobeItemPreview);
				}
				else
				{
					base.SetImmediate(drawerBinding.Data.CurrentMinifigureWardrobeItem);
				}
			}
		}
	}
	#endregion
}
