/*
 * Base wardrobe item asset that is also an IUnlockable, pairing a configuration with an id and a
 * reward requirement. IsUnlocked asks the static RewardProfile instance, so it needs an enabled
 * profile, and an empty requirement counts as unlocked. Unlock reports success without further
 * work.
 */
using TelroDex.Inventories;
using TelroDex.Unlockables;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex.Wardrobe
{
    [System.Serializable]
    public abstract class MinifigureWardrobe_Item : ScriptableObject, IUnlockable
    {
        [SerializeField] MinifigureWardrobe_ItemConfiguration _configuration;
        [SerializeField] string _id;
        [SerializeField] string _unlockRewardRequirement;
        [SerializeField] bool _showRewardWindow = true;
        
        public MinifigureWardrobe_ItemConfiguration Configuration => _configuration;
        public string Id => _id;
        public string RewardRequirement => _unlockRewardRequirement;
        public bool ShowRewardWindow => _showRewardWindow;

        public bool IsUnlocked => RewardProfile.instance.HasReward(RewardRequirement);
        public virtual bool VisibleInGUI => IsUnlocked;

        public virtual void Unlock(Response response)
        {
            response.Result = CallResult.Success;
        }
    }
}
