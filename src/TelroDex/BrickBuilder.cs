/*
 * Removes a placed brick from the currently selected construction spot. The spot binding is looked
 * up by a serialized name during the asynchronous awake. RemoveBuildingBrick returns false when no
 * spot is bound, when the brick is in the palette, or when deletion is disallowed; the last case
 * also shows an error for the brick. Otherwise it performs a state-saving command through
 * ChangeHistory and then destroys the brick through BrickInstantiator.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Undo;
using System.Collections;
using UnityEngine;

namespace TelroDex
{
    public class BrickBuilder : SingletonInitializationBehaviour<BrickBuilder>
    {
        [SerializeField]
        private string selectedConstructionSpotBindingName;

        [Injected]
        private IBinding<ConstructionSpot> selectedConstructionSpotBinding;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out selectedConstructionSpotBinding, selectedConstructionSpotBindingName)
            );
        }

        public bool RemoveBuildingBrick(Brick brick)
        {
            if (!selectedConstructionSpotBinding.IsBound)
            {
                return false;
            }

            if (brick.InPalette)
            {
                return false;
            }

            if (!brick.AllowDeletion)
            {
                BrickErrorHandler.instance.ShowBrickError(brick);
                return false;
            }

            // The command runs before destruction, so the saved spot state still contains this
            // brick.
            var command = new SaveCurrentConstructionSpotStateCommand { Spot = brick.ConstructionSpot };
            ChangeHistory.PerformCommand(command);

            if (!BrickInstantiator.TryDestroyBrickOfSpot(selectedConstructionSpotBinding.Data, brick))
                return false;

            return true;
        }
    }
}
