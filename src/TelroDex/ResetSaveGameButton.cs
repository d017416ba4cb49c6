/*
 * On click, asks the bound profiles handler to create a new profile.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.Profiles;

namespace TelroDex
{
    public class ResetSaveGameButton : CSButton<ProfilesHandler>
    {
        protected override void OnClicked()
        {
            Source.CreateNewProfile();
        }
    }
}
