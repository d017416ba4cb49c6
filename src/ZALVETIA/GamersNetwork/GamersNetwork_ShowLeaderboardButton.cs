/*
 * Button that asks GamersNetwork to show the leaderboard named by its serialized id.
 */
using UnityEngine;
using ZALVETIA.Essentials;

namespace ZALVETIA.GamersNetwork
{
    public class GamersNetwork_ShowLeaderboardButton : CSButton
    {
        /// <summary>
        /// Passed unchanged to GamersNetwork.ShowLeaderboard on every click.
        /// </summary>
        [SerializeField, Tooltip("If empty: Default leaderboards gets shown based on implementation")]
        string leaderboardId = "";

        protected override void OnClicked()
        {
            GamersNetwork.ShowLeaderboard(leaderboardId);
        }
    }
}
