/*
 * Button that aborts the bound explicit-context minigame when clicked, and does nothing while its
 * source binding is unbound.
 */
using ZALVETIA.Essentials;

namespace TelroDex.Minigames
{
    public class IMinigame_ExplicitContext_AbortButton : CSButton<IBinding<IMinigame_ExplicitContext>>
    {
        protected override void OnClicked()
        {
            if (!Source.IsBound)
                return;

            Source.Data.Abort();
        }
    }
}
