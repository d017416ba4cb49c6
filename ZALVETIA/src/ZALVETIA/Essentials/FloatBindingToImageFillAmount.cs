/*
 * Drives the Image's fillAmount from a bound float, either passing it through or stepping it down
 * to multiples of stepSize.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;
using ZALVETIA.Essentials.Math;
using UnityEngine.UI;

namespace ZALVETIA.Essentials
{
    [RequireComponent(typeof(Image))]
    public class FloatBindingToImageFillAmount : InitializationBehaviour<IBinding<float>>
    {
        [SerializeField]
        [Tooltip( " 0: Continous (as Source)\n>0: Floor to multiple (when source == 1 - fillAmount == 1)")]
        private float   stepSize   = 0;

        private Image barImage;
    
        protected override IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();
            
            barImage = GetComponent<Image>();
        }
    
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            // A source of exactly 1 skips stepping, so a full source always fills the bar
            // completely instead of stopping at the last step below 1.
            if( stepSize == 0 || source.Data == 1)
            {
                barImage.fillAmount = source.Data;    
                return;
            }
            
            // Clamp01 keeps the stepped value within the 0 to 1 range that fillAmount uses.
            barImage.fillAmount = Mathf.Clamp01( NumberHelper.Floor(source.Data, stepSize));
        }
    }
}
