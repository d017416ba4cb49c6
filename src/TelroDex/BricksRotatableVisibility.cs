/*
 * Shows an element according to whether the bound brick may rotate. visibleWhenNoneSelected
 * decides how an invalid meta is treated: Valid false gives visible when the flag is true and
 * hidden when it is false.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public class BricksRotatableVisibility : Visibility<IBinding<BrickHandlerMeta>>
    {
        [SerializeField]
        private bool visibleWhenNoneSelected = true;

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            if (!Source.IsBound)
            {
                SetVisible(invert);
                return;
            }

            if (visibleWhenNoneSelected)
            {
                SetVisible(!Source.Data.Valid || Source.Data.Brick.allowRotation);
            }
            else
            {
                SetVisible(Source.Data.Valid && Source.Data.Brick.allowRotation);
            }
        }
    }
}
