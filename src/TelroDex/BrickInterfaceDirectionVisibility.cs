/*
 * Shows its content only while the source BrickInterface's Directions share at least one flag with
 * visibleOn, and re-checks this whenever that service changes.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public class BrickInterfaceDirectionVisibility : Visibility<BrickInterface>
    {
        [SerializeField] private BrickInterface.InterfaceDirection visibleOn;

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            SetVisible((Source.Directions & visibleOn) != 0);
        }
    }
}
