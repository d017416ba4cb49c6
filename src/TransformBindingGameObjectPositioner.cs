/*
 * Moves one transform onto another, copying position and optionally rotation. The moved object, an
 * offset reference and the target each come from an optional named binding. A binding is fetched
 * only when its name is not the placeholder "_"; otherwise the field stays null, and this object's
 * transform stands in for the moved object and the target. Positioning reruns on each service
 * change and waits until every fetched binding is bound.
 */
using TelroDex;
using ZALVETIA.Essentials;
using System.Collections;
using UnityEngine;

public class TransformBindingGameObjectPositioner : InitializationBehaviour
{
    [SerializeField] private string opt_movedTransformName = "_";
    [Injected] private IBinding<Transform> opt_movedTransform;

    [SerializeField] private string opt_movedTransformOffsetName = "_";
    [Injected] private IBinding<Transform> opt_movedTransformOffset;

    [SerializeField] private string opt_targetTransformName = "_";
    [Injected] private IBinding<Transform> opt_targetTransform;
    [SerializeField] private bool setRotation = false;
    [SerializeField] private bool setPosition = true;    

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx());

        if (opt_movedTransformName != "_")
        {
            yield return GetService(out opt_movedTransform, opt_movedTransformName, false, true, true);
        }

        if (opt_movedTransformOffsetName != "_")
        {
            yield return GetService(out opt_movedTransformOffset, opt_movedTransformOffsetName, false, true, true);
        }

        if (opt_targetTransformName != "_")
        {
            yield return GetService(out opt_targetTransform, opt_targetTransformName, false, true, true);
        }
    }

    protected override void OnServiceChanged()
    {
        UpdatePositioning();
    }

    void UpdatePositioning()
    {
        // Skips all work while the object or component is inactive.
        if (!gameObject.activeInHierarchy || !isActiveAndEnabled) return;

        // A fetched binding that is still unbound blocks positioning instead of falling back to
        // this transform.
        if (opt_movedTransform != null && !opt_movedTransform.IsBound) return;
        if (opt_movedTransformOffset != null && !opt_movedTransformOffset.IsBound) return;
        if (opt_targetTransform != null && !opt_targetTransform.IsBound) return;
        
        Transform movedTransform = (opt_movedTransform != null && opt_movedTransform.IsBound) ? opt_movedTransform.Data : transform;
        Transform movedTransformOffset = (opt_movedTransformOffset != null && opt_movedTransformOffset.IsBound) ? opt_movedTransformOffset.Data : null;
        Transform targetTransform = (opt_targetTransform != null && opt_targetTransform.IsBound) ? opt_targetTransform.Data : transform;

        Vector3 offsetPosition = Vector3.zero;
        Quaternion offsetQuaternion = Quaternion.identity;

        // With an offset transform, its pose relative to the moved object is kept, so the offset
        // point rather than the pivot lands on the target.
        if (movedTransformOffset != null)
        {
            if (setRotation)
            {
                offsetQuaternion = Quaternion.Inverse(movedTransformOffset.rotation) * movedTransform.rotation;
            }

            if (setPosition)
            {
                offsetPosition = movedTransform.position - movedTransformOffset.position;
            }
        }

        if (setRotation)
        {
            // Converts the world offset into the moved object's local frame and re-expresses it
            // after rotating, so the offset turns with the object. Example: an offset of (1,0,0)
            // on an object turned 90° about Y becomes local (0,0,1); with an identity new
            // rotation, the pivot goes to target + (0,0,1).
            offsetPosition = Quaternion.Inverse(movedTransform.rotation) * offsetPosition;

            // Applies the moved object's rotation relative to the offset transform on top of the
            // target rotation; without an offset, it copies the target rotation.
            movedTransform.rotation = targetTransform.rotation * offsetQuaternion;

            offsetPosition = movedTransform.rotation * offsetPosition;
        }

        if (setPosition)
        {
            movedTransform.position = offsetPosition + targetTransform.position;
        }
    }
}
