/*
 * Builds the wardrobe item list. When clearOnSceneUnload is set, it destroys the created children
 * as soon as the scene that holds their parent starts unloading.
 */
using System.Collections;
using System.Collections.Generic;
using TelroDex.Wardrobe;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WardrobeItemListCreator : AListBindingListCreator<MinifigureWardrobe_Item>
{
	[SerializeField] private bool clearOnSceneUnload = true;

	[Injected]
	private IBinding<int> saveSlotBinding;
	[SerializeField]
	private string saveSlotBindingName;
	
	#region Unity Messages
	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(
			base.AwakeEx(),
			GetService(out saveSlotBinding, saveSlotBindingName, false, true, true)
		);
		
		// The handler is added only after initialization completes. It is removed on destroy in
		// either case, which has no effect if it was never added.
		if (clearOnSceneUnload)
		{
			CSSceneManager.OnBeforeUnloadScene += CSSceneManager_OnBeforeUnloadScene;
		}
	}

	protected override void OnDestroyEx()
	{
		base.OnDestroyEx();
		CSSceneManager.OnBeforeUnloadScene -= CSSceneManager_OnBeforeUnloadScene;
	}

	private void CSSceneManager_OnBeforeUnloadScene(Scene scene)
	{
		if (scene != InstantiateParent.gameObject.scene)
		{
			return;
		}
		
		InstantiateParent.DestroyChildrenImmediate();
	}
	
	#endregion
}
