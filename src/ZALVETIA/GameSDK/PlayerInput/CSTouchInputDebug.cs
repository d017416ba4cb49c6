/*
 * Exposes counts of tracked touches, split by where each touch started and where it is now, as
 * read-only properties marked for the cheat GUI. Each getter queries CSTouchInput on every read,
 * so the values match its most recent update.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using Rewired;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput
{
    public class CSTouchInputDebug : InitializationBehaviour
    {
        [CheatGuiDisplayable(true, true, true)]
        bool showGUI;

        /// <summary>
        /// A single flag counts both halves of the other pair; this one includes touches that
        /// started over the GUI whether or not they are still over it.
        /// </summary>
        [CheatGuiDisplayable(false, true, true)]
        public int TouchCount_StartedOverGUI______________________ { get { return CSTouchInput.GetTouchCount(CSTouchInput.TouchSelector.StartedOverGUI); } }
        [CheatGuiDisplayable(false, true, true)]
        public int TouchCount_StartedNotOverGUI___________________ { get { return CSTouchInput.GetTouchCount(CSTouchInput.TouchSelector.StartedNotOverGUI); } }
        /// <summary>
        /// Combined flags require both conditions, so the four combined counts split the tracked
        /// touches with no overlap and add up to the total.
        /// </summary>
        [CheatGuiDisplayable(false, true, true)]
        public int TouchCount_StartedOverGUI_CurrentlyOverGUI______ { get { return CSTouchInput.GetTouchCount(CSTouchInput.TouchSelector.StartedOverGUI | CSTouchInput.TouchSelector.CurrentlyOverGUI); } }
        [CheatGuiDisplayable(false, true, true)]
        public int TouchCount_StartedOverGUI_CurrentlyNotOverGUI___ { get { return CSTouchInput.GetTouchCount(CSTouchInput.TouchSelector.StartedOverGUI | CSTouchInput.TouchSelector.CurrentlyNotOverGUI); } }
        [CheatGuiDisplayable(false, true, true)]
        public int TouchCount_StartedNotOverGUI_CurrentlyOverGUI___ { get { return CSTouchInput.GetTouchCount(CSTouchInput.TouchSelector.StartedNotOverGUI | CSTouchInput.TouchSelector.CurrentlyOverGUI); } }
        [CheatGuiDisplayable(false, true, true)]
        public int TouchCount_StartedNotOverGUI_CurrentlyNotOverGUI { get { return CSTouchInput.GetTouchCount(CSTouchInput.TouchSelector.StartedNotOverGUI | CSTouchInput.TouchSelector.CurrentlyNotOverGUI); } }
    }
}
