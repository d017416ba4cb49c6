/*
 * Profile handler that holds no data: Serialize returns null and the other members do nothing. Its
 * overrides skip the base calls, so it neither waits for ProfilesHandler nor registers with it.
 * Enabling only sets the static PlayerPrefsInitialized flag.
 */
using System.Collections;

namespace ZALVETIA.GameSDK.Profiles
{
	public class CSPlayerPrefsProfile : AProfileDataHandler
	{
		public static bool PlayerPrefsInitialized { get; private set; }

		public override string ProfileDataHandlerId => "PlayerPrefs";

		protected override IEnumerable AwakeEx()
		{
			yield break;
		}

		protected override void OnEnableEx()
		{
			PlayerPrefsInitialized = true;
		}

		protected override void OnDisableEx()
		{

		}

		public override void ClearData()
		{

		}

		public override void CreateInitialProfile()
		{

		}

		public override void Deserialize(byte[] data)
		{

		}

		public override byte[] Serialize()
		{
			return null;
		}
	}
}
