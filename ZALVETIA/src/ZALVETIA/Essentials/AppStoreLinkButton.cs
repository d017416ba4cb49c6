/*
 * A button that, when clicked, either asks for an app review or opens the store page through
 * AppStoreLink, depending on the serialized action.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
	public class AppStoreLinkButton : CSButton<AppStoreLink>
	{
		public enum Action
		{
			Rate,
			OpenStore,
		}
		[SerializeField]
		private Action action = Action.OpenStore;
		protected override void OnClicked()
		{
			switch (action)
			{
				case Action.Rate: AppStoreLink.ReviewApp(); break;
				case Action.OpenStore: AppStoreLink.OpenStore(); break;
			}
		}
	}
}
