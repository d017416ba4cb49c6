namespace TelroDex
{
    using UnityEngine;

    public class FinishCriteria_Area_Minifigure : AFinishCriteria_Area
    {
        /// <summary>
        /// The goal follows the latest body to enter: a non-minifigure entering afterwards sets it
        /// back to false.
        /// </summary>
        protected override void Area_RbEntered(Rigidbody obj)
        {
            MinifigureAnimatorUpdater minifigureAnimatorUpdater =
                obj.GetComponentInParent<MinifigureAnimatorUpdater>();
            Achieved = minifigureAnimatorUpdater != null;
        }
    }
}
