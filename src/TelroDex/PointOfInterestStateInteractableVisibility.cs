/*
 * Shows or hides its object depending on whether the current point-of-interest state is
 * interactable, re-evaluated on each service change.
 */
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class PointOfInterestStateInteractableVisibility : Visibility<PointOfInterestState>
    {
        //---Private-Consts-and-Types------------------------//

        //---Private-Events---------------------------------//

        //---Inspector-Fields---------------------------//

        //---Private-Fields---------------------------------//

        //---Public-Events---------------------------------//

        //---Private-Properties-----------------------//

        //---Public-Properties------------------------//


        //---Unity-Methods----------------------------//

        //---Base-Overrides---------------------------//

        //---Public-Methods---------------------------//

        //---Private-Methods--------------------------//

        //---Events-Handling-Methods------------------//

        //---CheatGui-Methods-------------------------//

        //---InitializationBehaviour-Methods----------//

        //---Private-Methods-------------------------------//

        //---Update-methods---------------------------//

        //---Other-methods-(sorted-by-region)---------//

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            // While the state source is unbound, the inherited invert flag alone decides
            // visibility.
            if (Source.IsBound == false)
            {
                SetVisible(invert, false);
                return;
            }

            // Visible when a state entry has been selected and carries a non-blank interaction
            // key; a null config means no entry has been chosen yet.
            SetVisible(Source.CurrentStateConfig != null && Source.CurrentStateConfig.Interactable, false);
        }
    }
}
