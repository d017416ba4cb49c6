/*
 * Shows or hides its object depending on whether PointerTypeManager's last pointer type is in the
 * visibleOn list, and checks again whenever the injected service changes.
 */
using ZALVETIA.Essentials;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput
{
    public class PointerTypeVisibility : Visibility
    {
        [SerializeField]
        List<PointerTypeManager.PointerType> visibleOn = new List<PointerTypeManager.PointerType>();

        [SerializeField, HideInInspector]
        PointerTypeManager.PointerType pointerType;

        [Injected]
        PointerTypeManager pointerTypeManager;

        /// <summary>
        /// An empty list takes the single hidden pointerType value, so an object configured only
        /// through that field still gets one entry; AwakeEx repeats this at runtime.
        /// </summary>
        void OnValidate()
        {
            if (visibleOn.Count == 0)
            {
                visibleOn.Add(pointerType);
            }
        }

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(base.AwakeEx(), GetService(out pointerTypeManager, null, false, true, true));
            if (visibleOn.Count == 0)
            {
                visibleOn.Add(pointerType);
            }
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            SetVisible(visibleOn.Any(x => x == pointerTypeManager.LastPointerType));
        }
    }
}
