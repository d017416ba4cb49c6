using System.Linq;
using System.Threading.Tasks;
using TelroDex;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Animations;

/// <summary>
/// This script will find a poi in the scene by name.
/// It will instantiate a prefab at the position of that poi and move along with it.
/// A use case for this is to show an interaction bubble at a poi that is currently not in scene
/// </summary>
[DefaultExecutionOrder(-32000)] // We want this script to execute before PointOfInterest and PointOfInterestStateBinder
public class RemotePoiInteractionBubbleHandler : InitializationBehaviour
{
    [SerializeField]
    private string remotePoiName = default;

    [SerializeField, Tooltip("only search pois within this parent")]
    private Transform optionalSearchParent = default;

    [SerializeField]
    private GameObject prefab = default;

    private PoolableReference<Transform> instanceRef;

    protected override void OnEnableEx()
    {
        base.OnEnableEx();

        Registry<PointOfInterest>.ElementAdded += Registry_ElementAdded;
        Registry<PointOfInterest>.ElementRemoved += Registry_ElementRemoved;

        // Handles a POI that was registered before this component was enabled; a null result is
        // ignored by the handler.
        var existingRemotePoi = Registry<PointOfInterest>.Elements
            .FirstOrDefault(x => x.Name == remotePoiName && (optionalSearchParent == null || x.transform.IsChildOf(optionalSearchParent)));

        Registry_ElementAdded(existingRemotePoi);
    }

    /// <summary>
    /// async void: the destruction runs after a yield, so a disable and re-enable in the same frame
    /// gets a fresh instanceRef while the old instance is still destroyed.
    /// </summary>
    protected override async void OnDisableEx()
    {
        base.OnDisableEx();

        Registry<PointOfInterest>.ElementAdded -= Registry_ElementAdded;
        Registry<PointOfInterest>.ElementRemoved -= Registry_ElementRemoved;

        if(instanceRef == null)
        {
            return;
        }

        PoolableReference<Transform> instanceRefToCheck = instanceRef;
        // Cleared before awaiting so a re-enable in the meantime creates its own instance instead
        // of reusing this one.
        instanceRef = null;

        await Task.Yield(); // may we get disabled and reenabled before the end of the frame? ~> postpone destruction to the end of the frame
        if(instanceRefToCheck?.Get() != null)
        {
            instanceRefToCheck.Get().gameObject.DestroyImmediate();
        }
    }

    private void Registry_ElementAdded(PointOfInterest addedPoi)
    {
        if(addedPoi == null)
        {
            return;
        }

        // Only one bubble per handler; later matching POIs are ignored while an instance is alive.
        bool instanceExists = instanceRef?.Get() != null;
        if(instanceExists)
        {
            return;
        }

        if(addedPoi.Name != remotePoiName || (optionalSearchParent != null && !addedPoi.transform.IsChildOf(optionalSearchParent)))
        {
            return;
        }

        // The lock keeps initialization from running until the constraint and reference are set
        // up; the instance is activated only at the end.
        using (Initializer.Lock())
        {
            var instance = prefab.Instantiate(addedPoi.transform, active: ActivationType.ActivateAfterSetup);

            var constraint = instance.GetComponent<ParentConstraint>();
            // The bubble is parented under the POI but constrained to this handler's transform, so
            // it follows the handler.
            constraint.SetSource(0, new ConstraintSource()
            {
                weight = 1,
                sourceTransform = transform
            });

            instanceRef = new PoolableReference<Transform>(instance.transform);

            instance.SetActive(true);
        }
    }

    private async void Registry_ElementRemoved(PointOfInterest removedPoi)
    {
        var instanceTransform = instanceRef?.Get();
        // Only the POI that is the instance's parent, with the same name and search scope,
        // triggers removal.
        bool removedPoiAffectsInstance = removedPoi.Name == remotePoiName
            && instanceTransform != null
            && instanceTransform.parent == removedPoi.transform
            && (optionalSearchParent == null || removedPoi.transform.IsChildOf(optionalSearchParent));

        if(!removedPoiAffectsInstance)
        {
            return;
        }

        PoolableReference<Transform> instanceRefToCheck = instanceRef;
        await Task.Yield(); // may the removed poi be recreated during this frame? ~> postpone destruction to the end of the frame
        if(instanceRefToCheck?.Get() != null)
        {
            instanceRefToCheck.Get().gameObject.DestroyImmediate();
        }
    }
}
