/*
 * Drives a PlayableDirector by hand instead of letting it play. On enable it switches the director
 * to manual updates. On enable and whenever OnServiceChanged fires, it sets the director's time
 * from the subclass-supplied Value and evaluates it. Value is read as a fraction of the duration
 * when valueIsNormalizedTime is set, otherwise as seconds.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace ZALVETIA.Essentials.Timelines {
    public abstract class APlayableDirectorEvaluator : InitializationBehaviour {
        #region Fields
        [SerializeField] protected PlayableDirector playableDirector;
        [SerializeField] protected bool valueIsNormalizedTime = true;
        #endregion Fields

        #region Properties
        protected abstract float Value { get; }
        /// <summary>
        /// Negative infinity maps to 0 and positive infinity to the director's duration; finite
        /// values pass through unchanged.
        /// </summary>
        private float CurrentValue => Value == float.NegativeInfinity ? 0 : Value == float.PositiveInfinity ? (float) playableDirector.duration : Value;
        #endregion Properties

        #region Methods
        protected override void OnEnableEx () {
            base.OnEnableEx ();
            if (playableDirector == null) {
                return;
            }
            // In manual mode the director does not advance by itself, so only the Evaluate calls
            // below move it.
            playableDirector.timeUpdateMode = DirectorUpdateMode.Manual;
            EvaluatePlayableDirector();
        }
        protected override void OnServiceChanged () {
            base.OnServiceChanged ();
            EvaluatePlayableDirector();
        }
        private void EvaluatePlayableDirector () {
            if (playableDirector == null) {
                return;
            }
            playableDirector.time = valueIsNormalizedTime ? playableDirector.duration * CurrentValue : CurrentValue;
            playableDirector.Evaluate();
        }
        #endregion Methods
    }
}
