/*
 * Shows the current reward's object under a target transform. The provider binding is fetched by
 * name during awake. Each service change clears the target's children and, when the binding is
 * bound and its provider has an object, instantiates that object there, activated.
 */
using System;
using ZALVETIA.Essentials;
using UnityEngine;
using System.Collections;

public class RewardScreenObjectInstantiator : InitializationBehaviour
{
    [SerializeField]
    private Transform targetTransform;

    [Injected]
    private IBinding<IRewardScreenDataProvider> rewardScreenDataProviderBinding;
    [SerializeField]
    private string rewardScreenDataProviderBindingName;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(
            base.AwakeEx(),
            this.GetService(out rewardScreenDataProviderBinding, this.rewardScreenDataProviderBindingName)
        );
    }

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();

        // Clearing comes before the bound check, so unbinding or a provider without an object
        // leaves the target empty.
        this.targetTransform.DestroyChildrenImmediate();

        if(!this.rewardScreenDataProviderBinding.IsBound)
        {
            return;
        }

        var obj = this.rewardScreenDataProviderBinding.Data.Object;
        if(obj == null)
        {
            return;
        }

        GameObjectHelper.Instantiate(obj, this.targetTransform, null, null, null, null, ActivationType.Activate);
    }
}
