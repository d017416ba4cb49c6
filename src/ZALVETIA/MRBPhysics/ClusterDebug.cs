/*
 * Holds inspector-editable switches for cluster debug output, toggling mass and iterative-error
 * display, plus a text colour; it has no behaviour.
 */
using UnityEngine;
using ZALVETIA.Essentials;

namespace ZALVETIA.MRBPhysics
{
    //-------------------------------------------------------------------------
    public class ClusterDebug : InitializationBehaviour
    {
        public bool active  = true;
        public bool showMass = true;
        public bool showIterativeError = true;
        public Color textColor = Color.magenta;
    }
}
