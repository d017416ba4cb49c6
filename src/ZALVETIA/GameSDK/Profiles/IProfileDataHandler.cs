/*
 * A named profile participant that resets itself, creates default data and converts its state to
 * and from bytes.
 */
namespace ZALVETIA.GameSDK.Profiles
{
    public interface IProfileDataHandler
    {
        string ProfileDataHandlerId { get; }

        void CreateInitialProfile();
        void ClearData();

        byte[] Serialize();
        void Deserialize(byte[] data);
    }
}
