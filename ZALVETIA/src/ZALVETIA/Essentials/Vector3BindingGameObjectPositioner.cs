/*
 * Keeps a target Transform at the constrained position read from a Vector3 binding. It listens for
 * the binding's data changes only while enabled. It applies a change at once only when immediate
 * mode is on, and OnServiceChanged also applies the position.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public class Vector3BindingGameObjectPositioner : InitializationBehaviour<IBinding<Vector3>>
    {
        [SerializeField]
        private Transform target;

        [SerializeField]
        [Tooltip("True: Changed immediate when binding changes.\nFalse: Change in next DependencySynchronizer.RunQueue")]
        private bool changeImmediateOnBindingDataChanged;

        [SerializeField]
        private Constraint3 constraint = Constraint3.Default;

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            source.OnDataChanged += Source_OnDataChanged;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            // Removes the same handler on disable, so a disabled component no longer moves the
            // target.
            source.OnDataChanged -= Source_OnDataChanged;
        }

        protected override void OnServiceChanged()
        {
            // This path applies the constraint, as does the immediate path.
            target.transform.position = constraint.Constrain(source.Data);
        }

        private void Source_OnDataChanged(bool wasBoundBefore)
        {
            // Also skips when the source is unbound, so Data is not read from an unbound source
            // here.
            if (!changeImmediateOnBindingDataChanged || !source.IsBound)
            {
                return;
            }

            target.transform.position = constraint.Constrain(source.Data);
        }
    }
}
