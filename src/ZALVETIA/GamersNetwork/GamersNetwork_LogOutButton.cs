/*
 * Log-out button: a click calls DeInitialize on its bound GamersNetwork Source.
 */
using ZALVETIA.Essentials;

namespace ZALVETIA.GamersNetwork
{
    public class GamersNetwork_LogOutButton : CSButton<GamersNetwork>
    {
        protected override void OnClicked()
        {
            Source.DeInitialize();
        }
    }
}
