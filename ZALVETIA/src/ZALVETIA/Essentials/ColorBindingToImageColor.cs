/*
 * Copies the bound Color from an IBinding<Color> source into the Image on this object on each
 * service change; while the source is unbound, the Image keeps its last color.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ZALVETIA.Essentials
{
    [RequireComponent(typeof(Image))]
    public class ColorBindingToImageColor : InitializationBehaviour<IBinding<Color>>
    {
        private Image image;
        
        protected override IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();
            
            image = GetComponent<Image>();
        }
        
        
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            if (source.IsBound == false)
                return;
            
            image.color = source.Data;
        }
    }
}
