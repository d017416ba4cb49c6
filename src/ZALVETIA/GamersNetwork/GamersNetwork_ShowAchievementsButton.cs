/*
 * Button that opens the achievements view through the static GamersNetwork.ShowAchievements call.
 */
using ZALVETIA.Essentials;

namespace ZALVETIA.GamersNetwork
{
    public class GamersNetwork_ShowAchievementsButton : CSButton
    {
        protected override void OnClicked()
        {
            GamersNetwork.ShowAchievements();
        }
    }
}
