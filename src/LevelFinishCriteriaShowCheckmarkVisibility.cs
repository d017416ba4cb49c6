/*
 * Shows or hides a criterion's checkmark depending on the criterion's context and on whether the
 * simulation has started.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;

public class LevelFinishCriteriaShowCheckmarkVisibility : Visibility<IBinding<ILevelFinishCriteria>, ConsistentServicesStepper>
{
    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();
        
        // With no criterion bound, visibility simply follows the invert flag.
        if (!Source.IsBound)
        {
            this.SetVisible(invert, forceSet: false);
            return;
        }
        
        // Build-mode criteria are always shown and simulate-mode ones only once the simulation has
        // started. Any other context leaves visibility unchanged.
        switch ((Source.Data as ALevelFinishCriteria).Context)
        {
            case LevelFinishCriteriaContext.BuildMode:
                this.SetVisible(true, forceSet: false);
                break;
            case LevelFinishCriteriaContext.SimulateMode:
                this.SetVisible(ConsistentServicesStepper.SimulationStarted, forceSet: false);
                break;
        }
    }
}
