/*
 * Turns a control on or off depending on whether the brick in the bound BrickHandlerMeta may be
 * deleted. The check runs on service changes, on every translate update from the second source and
 * on every rotation from the third source. Those two handlers are attached in OnEnableEx and
 * detached in OnDisableEx, so they fire only while the component is enabled.
 */
using ZALVETIA.Essentials;
using System.Collections.Generic;
using UnityEngine;
using TelroDex.Grid;

namespace TelroDex
{
    public class BricksDeleteableInteractability : Interactability<IBinding<BrickHandlerMeta>, BrickTranslator2, BrickRotator>
    {
        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            Source2.TranslateUpdated += Source2_TranslateUpdated;
            Source3.BricksRotated += Source3_BricksRotated;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            Source2.TranslateUpdated -= Source2_TranslateUpdated;
            Source3.BricksRotated -= Source3_BricksRotated;
        }

        private void Source3_BricksRotated(IEnumerable<Brick> obj)
        {
            OnServiceChanged();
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
                // With nothing bound, the invert flag alone sets the state.
                SetInteractable(invert);
                return;
            }

            SetInteractable(Source.Data.Valid && Source.Data.Brick.AllowDeletion);
        }
    }
}
