/*
 * Declares a hook that is given a local and a cloud ContentWithTail and reports its outcome
 * through a Response.
 */
using ZALVETIA.Essentials;

namespace ZALVETIA.FileSystem
{
	public interface IiCloudDialogEventHandler
	{
		void ShowDialog(ContentWithTail localFile, ContentWithTail cloudFile, Response response);
	}
}
