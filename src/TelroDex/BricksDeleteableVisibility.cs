/*
 * Shows or hides an element depending on whether the brick in the bound BrickHandlerMeta may be
 * deleted. The check runs on service changes and, while the component is enabled, on every
 * translate or rotate event from the second and third sources.
 */
using ZALVETIA.Essentials;
using System.Collections.Generic;
using UnityEngine;
using TelroDex.Grid;

namespace TelroDex
{
    public class BricksDeleteableVisibility : Visibility<IBinding<BrickHandlerMeta>, BrickTranslator2, BrickRotator>
    {
        /// <summary>
        /// When true, an invalid meta still shows the element. When false, the element needs a
        /// valid meta whose brick allows deletion; for example, Valid false makes it visible in the
        /// first mode and hidden in the second.
        /// </summary>
        [SerializeField]
        private bool visibleWhenNoneSelected = true;

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            Source2.TranslateUpdated += Source2_TranslateUpdated;
            Source3.BricksRotated += Source3_BricksRotated;
        }

        private void Source3_BricksRotated(IEnumerable<Brick> obj)
        {
            OnServiceChanged();
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            Source2.TranslateUpdated -= Source2_TranslateUpdated;
            Source3.BricksRotated -= Source3_BricksRotated;
        }

        private void Source2_TranslateUpdated(IEnumerable<Brick> obj, bool wasPlaceable, bool isPlaceable)
        {
            OnServiceChanged();
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            if (!Source.IsBound)
            {
                // An unbound source falls back to the invert flag.
                SetVisible(invert);
                return;
            }

            if (visibleWhenNoneSelected)
            {
                SetVisible(!Source.Data.Valid || Source.Data.Brick.AllowDeletion);
            }
            else
            {
                SetVisible(Source.Data.Valid && Source.Data.Brick.AllowDeletion);
            }
        }
    }
}
