using ZALVETIA.Essentials;

namespace TelroDex.Unlockables
{
    /// <summary>
    /// Something that is unlocked once its reward requirement has been gathered. The id is
    /// recorded on the reward when the unlock consumes it.
    /// </summary>
    public interface IUnlockable
    {
        string Id { get; }
        string RewardRequirement { get; }
        void Unlock(Response response);
    }
}
