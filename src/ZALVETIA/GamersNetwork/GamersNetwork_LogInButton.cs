/*
 * Log-in button: a click starts initialization on the GamersNetwork bound as its Source.
 */
using UnityEngine;
using ZALVETIA.Essentials;

namespace ZALVETIA.GamersNetwork
{
    public class GamersNetwork_LogInButton : CSButton<GamersNetwork>
    {
        protected override void OnClicked()
        {
            Source.Initialize();
        }
    }
}
