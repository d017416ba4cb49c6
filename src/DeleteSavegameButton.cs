/*
 * Resets the profile to a fresh initial one, yields until it is no longer saving, then restarts
 * the app.
 */
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.Profiles;

public class DeleteSavegameButton : CSButton
{
	private bool deleting;

	protected override void OnClicked()
	{
		DeleteSavegame();
	}

	private async void DeleteSavegame()
	{
		// Ignores further clicks while a reset is already under way.
		if (deleting)
		{
			return;
		}

		try
		{
			deleting = true;

			ProfilesHandler.instance.CreateInitialProfile();

			while (ProfilesHandler.instance.ProfileState == ProfilesHandler.State.Saving)
			{
				await Task.Yield();
			}

			AppRestarter.Restart();
		}
		finally
		{
			deleting = false;
		}
	}
}
