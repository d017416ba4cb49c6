using ZALVETIA.Essentials;
using System.Collections;

namespace TelroDex
{
    /// <summary>
    /// Runs before ConstructionSpotBuildGraphHandler (-1), so savegame positions are applied before
    /// that graph is built on enable.
    /// </summary>
    [UnityEngine.DefaultExecutionOrder(-2)]
    public class ConstructionSpotModifiableBricksPositionHandler : InitializationBehaviour
    {
        [Injected] ConstructionSpot constructionSpot = null;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out constructionSpot)
            );
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            // On enable, movable bricks take their savegame positions; on disable they go back to
            // their initial positions.
            constructionSpot.SetNonPaletteBricksSavegamePosition();
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            constructionSpot.ResetNonPaletteBricksToInitialPosition(true);
        }
    }
}
