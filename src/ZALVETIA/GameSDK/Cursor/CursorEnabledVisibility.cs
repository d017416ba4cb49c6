/*
 * Shows its target only while the last pointer type is one of the listed types, and checks again
 * on every PointerTypeManager change.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.PlayerInput;
using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.GameSDK.Cursor
{
    public class CursorEnabledVisibility : Visibility<PointerTypeManager>
    {
        /// <summary>
        /// Defaults to controller and mouse, so touch and XR hide the cursor unless the list is
        /// changed.
        /// </summary>
        [SerializeField] List<PointerTypeManager.PointerType> visibleOn = new List<PointerTypeManager.PointerType>() { PointerTypeManager.PointerType.CONTROLLER, PointerTypeManager.PointerType.MOUSE };

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            SetVisible(visibleOn.Contains(Source.LastPointerType));
        }
    }
}
