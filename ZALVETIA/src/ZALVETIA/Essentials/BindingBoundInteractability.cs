/*
 * Makes the control interactable only while its IBinding source is bound, re-checking on each
 * service change.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public class BindingBoundInteractability : Interactability<IBinding>
    {
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            
            SetInteractable( Source.IsBound);
        }
    }
}
