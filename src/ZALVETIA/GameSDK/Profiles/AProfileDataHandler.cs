/*
 * Base for profile data components. Awake waits for the ProfilesHandler service. While enabled,
 * the component is registered with ProfilesHandler and unregistered on disable. Subclasses supply
 * an id, initial-state creation, clearing and byte serialization.
 */
using ZALVETIA.Essentials;
using System.Collections;

namespace ZALVETIA.GameSDK.Profiles
{
	public abstract class AProfileDataHandler : InitializationBehaviour, IProfileDataHandler
	{
		public abstract string ProfileDataHandlerId { get; }

		public abstract void CreateInitialProfile();
		public abstract void ClearData();
		public abstract byte[] Serialize();
		public abstract void Deserialize(byte[] data);

		protected override IEnumerable AwakeEx()
		{
			yield return WaitAll(
				base.AwakeEx(),
				WaitForService<ProfilesHandler>()
			);
		}

		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			ProfilesHandler.Register(this);
		}

		protected override void OnDisableEx()
		{
			base.OnDisableEx();
			ProfilesHandler.UnRegister(this);
		}
	}
}
