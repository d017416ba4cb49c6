/*
 * Adapts a binding to any minigame into one to a ProgressingInteractionMinigame. It yields null
 * when the source is unbound or when the minigame is another type.
 */
using ZALVETIA.Essentials;

namespace TelroDex.Minigames
{
    public class MinigameToAProgressingInteractionMinigameBinding : BindingToBinding<AMinigame, ProgressingInteractionMinigame>
    {
        #region BINDING
        protected override ProgressingInteractionMinigame GetData()
        {
            if (!Source.IsBound)
                return null;

            return Source.Data as ProgressingInteractionMinigame;
        }
        #endregion
    }
}
