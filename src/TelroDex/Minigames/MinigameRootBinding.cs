/*
 * Root binding that holds an AMinigame, adding nothing to the base type.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex.Minigames
{
    public class MinigameRootBinding : RootBinding<AMinigame> { }
}
