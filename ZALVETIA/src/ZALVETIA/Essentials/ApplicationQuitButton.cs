/*
 * Button whose click requests a quit through AppStateHandler, where listeners can veto it.
 */
namespace ZALVETIA.Essentials
{
    public class ApplicationQuitButton : CSButton
	{
		protected override void OnClicked () 
		{
			AppStateHandler.Quit();
		}
	}
}
