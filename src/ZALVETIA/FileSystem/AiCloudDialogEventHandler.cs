/*
 * Defines the base component that presents a local-versus-cloud save choice and reports the choice
 * by setting a Response's result.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.FileSystem
{
	public abstract class AiCloudDialogEventHandler : InitializationBehaviour, IiCloudDialogEventHandler
	{
		public virtual string StartSceneName { get; private set; }
		public abstract void ShowDialog(ContentWithTail localFile, ContentWithTail cloudFile, Response response);
	}
}
