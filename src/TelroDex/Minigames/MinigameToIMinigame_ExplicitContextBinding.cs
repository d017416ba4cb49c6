/*
 * Exposes the bound minigame as IMinigame_ExplicitContext, yielding null when it doesn't implement
 * that interface.
 */
using ZALVETIA.Essentials;

namespace TelroDex.Minigames
{
    public class MinigameToIMinigame_ExplicitContextBinding : BindingToBinding<AMinigame, IMinigame_ExplicitContext>
    {
        #region BINDING
        protected override IMinigame_ExplicitContext GetData()
        {
            return Source.Data as IMinigame_ExplicitContext;
        }
        #endregion
    }
}
