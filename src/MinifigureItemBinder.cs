/*
 * Routes item configurations to per-slot bindings on a minifigure: the inspector list pairs each
 * slot with a RootBinding, AwakeEx turns that list into a lookup, and SetItem pushes a
 * configuration into the binding for one slot. Slots without an entry in the list are ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;
using Object = UnityEngine.Object;

public class MinifigureItemBinder : InitializationBehaviour
{
	public enum BindingSlotType {
		Head,
		FaceExtra,
		Eyes,
		Mouth,
		FaceAccessoryTex,
		FaceAccessory3D,
		HeadAccessory,
		Neck,
		Torso,
		Pants,
		RightHandItem,
		LeftHandItem,
		SkinColor
	}

	[Serializable]
	public class MinifigureItemBinderContainer {
		#region Inspector
		[SerializeField]
		private BindingSlotType _bindingSlot;
		[SerializeField]
		private RootBinding<ItemConfiguration> _configBinding;
		#endregion

		public BindingSlotType BindingSlot => _bindingSlot;

		public RootBinding<ItemConfiguration> ConfigBinding => _configBinding;
	}

	#region Inspector
	[SerializeField]
	protected List<MinifigureItemBinderContainer> bindings;
	#endregion
	
	private Dictionary<BindingSlotType, RootBinding<ItemConfiguration>> configBindingCache;

	protected override IEnumerable AwakeEx()
	{
		yield return base.AwakeEx();

		
		// ToDictionary throws an ArgumentException if two list entries share a slot, so each slot
		// may appear only once in the inspector list.
		configBindingCache =
			bindings.ToDictionary(x => x.BindingSlot, x => x.ConfigBinding);
	}
	

	public void SetItem(BindingSlotType slotType, ItemConfiguration configuration)
	{
		// This needs AwakeEx to have run first, because the cache is null until then.
		if (!configBindingCache.TryGetValue(slotType, out var binding))
		{
			return;
		}
		
		binding.SetImmediate(configuration);
	}
}
