/*
 * Button that sends one full input step to its ProgressingInteractionMinigame on each click.
 */
using ZALVETIA.Essentials;

namespace TelroDex.Minigames
{
    public class ProgressingInteractionMinigameButton : CSButton<ProgressingInteractionMinigame>
    {
        protected override void OnClicked()
        {
            Source.Input(1.0f);
        }
    }
}
