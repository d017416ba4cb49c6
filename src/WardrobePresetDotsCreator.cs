/*
 * Rebuilds one dot per preset save slot whenever the services change. It clears the old children
 * first and sets each new dot's RootBinding<int> to its slot index.
 */
using TelroDex;
using ZALVETIA.Essentials;
using UnityEngine;

public class WardrobePresetDotsCreator : InitializationBehaviour
{
	#region Inspector fields

	[SerializeField]
	private GameObject prefab;
	#endregion
	#region Unity Messages
	protected override void OnServiceChanged()
	{
		base.OnServiceChanged();

		transform.DestroyChildrenImmediate();
		using (Initializer.Lock())
		{
			for (int i = 0; i < Config_Lego.WardrobePresetSaveSlotCnt; ++i)
			{
				var go = prefab.Instantiate(transform);
				// The prefab must carry a RootBinding<int>, or this is null.
				var binding = go.GetComponent<RootBinding<int>>();
				binding.SetImmediate(i);
			}
		}
	}
	#endregion
}
