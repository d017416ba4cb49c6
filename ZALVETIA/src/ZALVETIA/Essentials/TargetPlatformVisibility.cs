/*
 * Shows the object only when the running platform, mapped through PlatformHelper.GetPlatform, is
 * in the visibleOn list; an empty list makes it invisible on every platform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CsvHelper;
using UnityEngine;
using static ZALVETIA.Essentials.PlatformHelper;

namespace ZALVETIA.Essentials
{
    public class TargetPlatformVisibility : Visibility
    {
        public List<Platform> visibleOn = new List<Platform>();

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            
            SetVisible(visibleOn.Contains(GetPlatform(Application.platform)), false);
        }
    }
}
