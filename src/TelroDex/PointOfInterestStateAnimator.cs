/*
 * Drives an Animator from a point-of-interest state. Whenever services change, the state string
 * from a bound source is looked up in a list of state-to-animation pairs. Every animator layer
 * that contains the mapped animation state then cross-fades to it. Unmapped or unbound states
 * leave the animator as it is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public class PointOfInterestStateAnimator : InitializationBehaviour
    {
        //---Private-Consts-and-Types------------------------//
        [Serializable]
        private class PoiStateAnimationMapping
        {
            //---Private-Fields---------------------//
            [SerializeField]
            private string _state;
            [SerializeField]
            private string _animationState;

            //---Base-Overrides-Methods-------------//

            //---Properties-------------------------//
            public string State => _state;
            public string AnimationState => _animationState;

            //---Private-Methods--------------------//

            //---Events-Handling-Methods------------//

            //---Other-mehtods-(sorted-by-region)-// 
        }

        //---Private-Events---------------------------------//

        //---Inspector-Fields---------------------------//
        [Injected]
        private IBinding<string> poiStateBinding;
        [SerializeField] private string poiStateBindingName;
        /// <summary>
        /// Searched in order; the first entry whose State equals the bound string wins, and later
        /// duplicates are ignored.
        /// </summary>
        [SerializeField]
        private List<PoiStateAnimationMapping> mapping;

        //---Private-Fields---------------------------------//
        private Animator animator;

        //---Public-Events---------------------------------//

        //---Private-Properties-----------------------//

        //---Public-Properties------------------------//

        //---Unity-Methods----------------------------//

        //---Base-Overrides---------------------------//

        //---Public-Methods---------------------------//

        //---Private-Methods--------------------------//

        //---Events-Handling-Methods------------------//

        //---CheatGui-Methods-------------------------//

        //---InitializationBehaviour-Methods----------//
        protected override IEnumerable AwakeEx()
        {
            // Taken from this object or its children, inactive ones included.
            animator = GetComponentInChildren<Animator>(true);

            yield return WaitAll(
                base.AwakeEx(),
                GetService(out poiStateBinding, poiStateBindingName, false, true, true));
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            UpdateAnimation();
        }
        
        private void UpdateAnimation()
        {
            // An animator without a controller has no states to check, so nothing is played.
            if (animator.runtimeAnimatorController == null)
                return;

            var animationName = GetAnimationName();

            // Null or empty means no bound data or no mapping; the current animation keeps
            // playing.
            if (String.IsNullOrEmpty(animationName))
                return;

            // Each layer is handled on its own, so a state present on only some layers still plays
            // there.
            for (var index = 0; index < animator.layerCount; index++)
            {
                var layerName = animator.GetLayerName(index);
                var animationHash = Animator.StringToHash(animationName);
                // Layers lacking the state are skipped with a warning instead of ending the loop.
                if (animator.HasState(index, animationHash) == false)
                {
                    UnityEngine.Debug.LogWarning($"Can not find animator state \"{animationName}\" in layer \"{layerName}\"!", this);
                    continue;
                }

                // Blends over a fixed 0.5 seconds rather than a fraction of the clip length.
                animator.CrossFadeInFixedTime(animationHash, 0.5f, index);
            }
        }

        private string GetAnimationName()
        {
            // Null while unbound, which UpdateAnimation treats as nothing to play.
            if (poiStateBinding.IsBound == false)
                return null;

            var animationMapping = mapping.FirstOrDefault(x => x.State == poiStateBinding.Data);
            if (animationMapping == null)
                return null;

            return animationMapping.AnimationState;
        }

        //---Private-Methods-------------------------------//

        //---Update-methods---------------------------//

        //---Other-methods-(sorted-by-region)---------//
    }
}
