/*
 * Tints the Image on this object by sampling a serialized Gradient at the bound float,
 * re-evaluated on each service change.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ZALVETIA.Essentials
{

    [ExecuteAlways]
    public class FloatBindingImageColorGradient : InitializationBehaviour<IBinding<float>>
    {
        [SerializeField]
        private Gradient color = default;
        
        private Image image;
    
        protected override IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();

            image = GetComponent<Image>();
        }
        
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            // An unbound source samples the gradient at 0, its left end.
            var value = 0f;

            if( source.IsBound)
                value = source.Data;
            
            image.color = color.Evaluate( value);
        }
    }
}
