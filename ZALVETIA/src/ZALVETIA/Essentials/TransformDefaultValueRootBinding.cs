/*
 * Binds a Transform and, when checkTransformChangedInUpdate is set, calls SetChanged on movement
 * by polling position, rotation and world scale against a stored snapshot.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public class TransformDefaultValueRootBinding : DefaultValueRootBinding<Transform>
    {
        [SerializeField]
        [Tooltip("Otherwise changed event will only be called when bound reference changes since transform is no InitializationBehaviour")]
        private bool checkTransformChangedInUpdate;

        /// <summary>
        /// Snapshot of the bound transform, taken when the bound reference changes and again after
        /// each reported movement.
        /// </summary>
        private Vector3 lastPosition;
        private Quaternion lastRotation;
        private Vector3 lastScale;

        protected override void DataChanges(Transform before, Transform after)
        {
            base.DataChanges(before, after);

            // A null new reference leaves the previous snapshot in place.
            if (after == null) return;

            lastPosition = after.position;
            lastRotation = after.rotation;
            // lossyScale is world-space scale, so scaling a parent also counts as a change.
            lastScale = after.lossyScale;
        }

        void Update()
        {
            if (!IsBound || !checkTransformChangedInUpdate) return;

            // Data is read once so all comparisons use the same reference.
            var data = Data;

            // Unity's Vector3 and Quaternion == are approximate, so moves below their tolerance
            // are not reported. The snapshot is refreshed when a change is reported.
            if(lastPosition != data.position || lastRotation != data.rotation || lastScale != data.lossyScale)
            {
                lastPosition = data.position;
                lastRotation = data.rotation;
                lastScale = data.lossyScale;
                SetChanged();
            }
        }
    }
}
