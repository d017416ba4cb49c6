/// <summary>
/// On each service change, sets visibility to whether the bound minigame is a
/// ProgressingInteractionMinigame, or to the inherited invert flag when nothing is bound.
/// </summary>
public class IsRotateMinigameVisibility : ZALVETIA.Essentials.Visibility<ZALVETIA.Essentials.IBinding<TelroDex.Minigames.AMinigame>> {
    protected override void OnServiceChanged() {
        base.OnServiceChanged();
        if (!Source.IsBound) {
            SetVisible(invert, false);
            return;
        }
        SetVisible(Source.Data is TelroDex.Minigames.ProgressingInteractionMinigame, false);
    }
}
