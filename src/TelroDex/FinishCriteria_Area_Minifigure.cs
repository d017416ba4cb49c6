namespace TelroDex
{
    using System.Linq;
    using UnityEngine;

    public class FinishCriteria_Area_Minifigure : AFinishCriteria_Area
    {
        /// <summary>
        /// The goal holds while a minifigure is among the bodies still inside: a non-minifigure
        /// entering afterwards sets it back to false only once no minifigure is left.
        /// </summary>
        protected override void Area_RbEntered(Rigidbody obj)
        {
            MinifigureAnimatorUpdater minifigureAnimatorUpdater =
                obj.GetComponentInParent<MinifigureAnimatorUpdater>();
            Achieved = minifigureAnimatorUpdater != null || IntersectingBodies.Any(rb => rb != null && rb.GetComponentInParent<MinifigureAnimatorUpdater>() != null);
        }
    }
}
