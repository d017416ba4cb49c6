/*
 * Moves, rotates and scales this object to match a reference Transform chosen by a
 * point-of-interest state binding. Whenever a service changes, the binding's string picks the
 * first mapping entry with an equal state. That entry's Transform supplies the world position,
 * rotation and local scale that are copied.
 */
namespace TelroDex
{
    using ZALVETIA.Essentials;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class PointOfInterestStateTransformSetter : InitializationBehaviour
    {
        [System.Serializable]
        public class PoiStateTransformMapping
        {
            [SerializeField]
            private string _state;
            public string State => _state;

            /// <summary>
            /// The <see cref="Transform"/>'s position, rotation and local scale is applied to this GameObject.
            /// </summary>
            [SerializeField, Tooltip("The Transform's position, rotation and local scale is applied to this GameObject.")]
            private Transform _transform;
            public Transform Transform => _transform;
        }

        /// <summary> Used to track the poi state that shall trigger the update of the new transform. </summary>
        [Inject, SerializeField]
        private IBinding<string> poiStateBinding;
        [SerializeField]
        private string poiStateBindingName = null;

        [SerializeField]
        private List<PoiStateTransformMapping> mapping = null;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                base.GetService(out poiStateBinding, poiStateBindingName, false, true, true));
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            UpdateTransform();
        }

        private void UpdateTransform()
        {
            var transformToSet = GetTransform();
            // An unbound binding, an unmatched state or an empty Transform slot leaves the current
            // pose unchanged.
            if (transformToSet == null)
                return;
            transform.position = transformToSet.position;
            transform.rotation = transformToSet.rotation;
            // Local scale is copied as is, so under differently scaled parents the world size can
            // differ from the reference.
            transform.localScale = transformToSet.localScale;
        }

        private Transform GetTransform()
        {
            if (!poiStateBinding.IsBound)
                return null;
            // Duplicate states resolve to the first entry in list order.
            return mapping.FirstOrDefault(x => x.State == poiStateBinding.Data)?.Transform;
        }
    }
}
