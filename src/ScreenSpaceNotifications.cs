/*
 * Handles on-screen notifications as strings. The list creator spawns one prefab per distinct
 * string in a shared collection, picking the prefab variant from the layout group's child
 * alignment. It tracks spawned items so the same string is not shown twice while its instance
 * lives. Each spawned notification carries a destroyer that removes it when its visibility
 * animation ends, or one frame after it is disabled. LateUpdate drops references to destroyed
 * instances, so a string can be shown again later.
 */
using ZALVETIA.Essentials;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class ScreenSpaceNotificationAnimationEventDestroyer : InitializationBehaviour
{
    [SerializeField] AVisibilityAnimator visibilityAnimator;
    /// <summary>
    /// Set once destruction has been scheduled or started; it guards against a second destroy and
    /// against re-enabling.
    /// </summary>
    bool destroyed;

    protected override IEnumerable AwakeEx()
    {
        yield return base.AwakeEx();
        destroyed = false;
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();

        // A notification already marked for destruction is deactivated again instead of being
        // reused.
        if (destroyed)
        {
            gameObject.SetActive(false);
            return;
        }

        visibilityAnimator.OnNextAnimationEnded += VisibilityAnimator_OnNextAnimationEnded;
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();

        visibilityAnimator.OnNextAnimationEnded -= VisibilityAnimator_OnNextAnimationEnded;
        // Disabling schedules destruction, so a hidden notification does not linger.
        Destroy();
    }

    protected override void OnDestroyEx()
    {
        base.OnDestroyEx();

        // Clearing the flag makes a still-pending Destroy continuation return at its destroyed
        // check.
        if (destroyed)
        {
            destroyed = false;
        }
    }

    /// <summary>
    /// Marks the object, waits for the next continuation, and then destroys it immediately. It
    /// skips the destroy if the object is already gone or the flag was cleared in between.
    /// </summary>
    private async void Destroy()
    {
        if (destroyed)
        {
            return;
        }

        destroyed = true;

        await Task.Yield();

        if (this == null)
        {
            return;
        }

        if (!destroyed)
        {
            return;
        }

        GameObjectHelper.DestroyImmediate(gameObject);
    }

    /// <summary>
    /// Fires once per animation end; the flag stops a second destroy.
    /// </summary>
    private void VisibilityAnimator_OnNextAnimationEnded()
    {
        if (!destroyed)
        {
            destroyed = true;
            GameObjectHelper.Destroy(gameObject);
        }
    }
}

public class ScreenSpaceNotificationsListCreator : InitializationBehaviour, IListCreator
{
    [SerializeField] Transform instantiateParent;
    [SerializeField] protected GameObject prefabToInstantiate_LeftAlign;
    [SerializeField] protected GameObject prefabToInstantiate_CenterAlign;
    [SerializeField] protected GameObject prefabToInstantiate_RightAlign;

    [Injected] IBinding<DependencyCollection<string>> bindingSource;
    [SerializeField] string bindingSourceName;

    LayoutGroup layoutGroup;

    /// <summary>
    /// Always returns zero.
    /// </summary>
    public int InstanceCount
    {
        get { return default; }
    }

    protected Transform InstantiateParent
    {
        // Falls back to this object's transform when no parent is assigned.
        get { return instantiateParent != null ? instantiateParent : transform; }
    }

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(),
                            GetService(out bindingSource, bindingSourceName, false, true, true));

        // The layout group's child alignment later selects which prefab to spawn, so this
        // component needs a LayoutGroup on the same object.
        layoutGroup = GetComponent<LayoutGroup>();
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();

        // Clears old children and rebuilds one instance for each string currently in the
        // collection before subscribing to later additions.
        InstantiateParent.DestroyChildrenImmediate();

        foreach (var item in bindingSource.Data)
        {
            Data_ItemAdded(item);
        }

        bindingSource.Data.ItemAdded += Data_ItemAdded;
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();

        if (bindingSource.IsBound)
        {
            bindingSource.Data.ItemAdded -= Data_ItemAdded;
        }
    }

    /// <summary>
    /// Skips values already displayed by a live instance. Left anchors pick the left prefab, center
    /// anchors the center prefab, and every other alignment the right prefab. The new instance's
    /// string binding is then set to the value.
    /// </summary>
    void Data_ItemAdded(string value)
    {
        if (!instances.Any(x =>
        {
            var b = x.Get();
            if (b == null)
            {
                return false;
            }

            return b.Data == value;
        }))
        {
            using (Initializer.Lock())
            {
                var go = GameObjectHelper.Instantiate(layoutGroup.childAlignment switch
                {
                    TextAnchor.UpperLeft or TextAnchor.MiddleLeft or TextAnchor.LowerLeft => prefabToInstantiate_LeftAlign,
                    TextAnchor.UpperCenter or TextAnchor.MiddleCenter or TextAnchor.LowerCenter => prefabToInstantiate_CenterAlign,
                    _ => prefabToInstantiate_RightAlign,
                }, InstantiateParent);
                var binding = go.GetComponent<RootBinding<string>>();
                binding.SetImmediate(value);

                instances.Add(new PoolableReference<RootBinding<string>>(binding));
            }
        }
    }

    /// <summary>
    /// Prunes references whose instance has been destroyed, which lets the same string be added
    /// again.
    /// </summary>
    void LateUpdate()
    {
        instances.RemoveAll(x => x.Get() == null);
    }

    List<PoolableReference<RootBinding<string>>> instances = new List<PoolableReference<RootBinding<string>>>();
}
