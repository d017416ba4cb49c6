/*
 * Supplies the director evaluator's value from a float binding that is looked up by name during
 * awake; while the binding is unbound, the value is 0.
 */
using System.Collections;
using UnityEngine;

namespace ZALVETIA.Essentials.Timelines {
    public class FloatBindingPlayableDirectorEvaluator : APlayableDirectorEvaluator {
        #region Fields
        [Injected] private IBinding<float> valueBinding;
        [SerializeField] private string valueBindingName;
        #endregion Fields

        #region Properties
        protected override float Value => valueBinding.IsBound ? valueBinding.Data : 0;
        #endregion Properties

        #region Methods
        protected override IEnumerable AwakeEx () {
            // Waits for both the base awake and the named binding lookup before awake finishes.
            yield return WaitAll(base.AwakeEx(), GetService(out valueBinding, valueBindingName, false, true, true));
        }
        #endregion Methods
    }
}
