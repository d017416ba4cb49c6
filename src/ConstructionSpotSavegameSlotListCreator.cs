/*
 * Recreates a set of slot children on awake. It destroys the existing children and, if the integer
 * source is bound, instantiates the prefab that many times under an initializer lock. The new
 * children are named Slot0, Slot1 and so on, and each is bound to its index.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

public class ConstructionSpotSavegameSlotListCreator : InitializationBehaviour<IBinding<int>>
{
    [SerializeField]
    GameObject prefab = null;

    protected override IEnumerable AwakeEx()
    {
        yield return base.AwakeEx();

        Recreate();
    }

    void Recreate()
    {
        transform.DestroyChildrenImmediate();

        if(!source.IsBound) return;

        using(Initializer.Lock())
        {
            for (int i = 0; i < source.Data; i++)
            {
                var newSlot = GameObjectHelper.Instantiate(prefab, transform, name: string.Format("Slot{0}", i)).GetComponent<RootBinding<int>>();
                newSlot.SetImmediate(i);
            }
        }
    }
}
