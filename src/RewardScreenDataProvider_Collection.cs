/*
 * Supplies reward-screen data from a game collection. Description picks one of three texts from an
 * optional quest reward in the injected reward profile and the collection's completion. Amount
 * reports the current or the remaining count, shifted by one unless the reward was already given
 * when the screen appears. While enabled it listens to the collection's Changed event and marks
 * itself changed so dependents refresh.
 */
using ZALVETIA.GameCollections;
using ZALVETIA.Essentials;
using TelroDex.Unlockables;
using System.Collections;
using UnityEngine;

public class RewardScreenDataProvider_Collection : InitializationBehaviour, IRewardScreenDataProvider
{
    public enum CollectionAmountValueTypeEnum
    {
        CurrentAmount,
        RemainingAmount
    }

    /// <summary>
    /// When false, Amount counts the reward still to be granted: RemainingAmount subtracts one more
    /// and CurrentAmount adds one.
    /// </summary>
    [SerializeField]
    private bool rewardAlreadyThrownWhenRewardScreenShown;

    [SerializeField]
    private GameCollection collection;

    [SerializeField]
    private CollectionAmountValueTypeEnum collectionAmountValueType = CollectionAmountValueTypeEnum.RemainingAmount;

    [SerializeField]
    private string _name;

    [SerializeField]
    private string _collectionQuestAcquiredReward;
    [SerializeField]
    private string _collectionQuestNotAcquiredDescription;
    [SerializeField]
    private string _collectionIncompleteDescription;
    [SerializeField]
    private string _collectionCompleteDescription;


    [SerializeField]
    private GameObject _object;

    [Injected]
    private RewardProfile rewardProfile;

    public string Name
    {
        get
        {
            return this._name;
        }
    }

    public string Description
    {
        get
        {
            // The quest check comes first: if a quest reward name is set and the profile lacks it,
            // the not-acquired text is shown even for a completed collection.
            if(!string.IsNullOrWhiteSpace(this._collectionQuestAcquiredReward) && !this.rewardProfile.HasReward(this._collectionQuestAcquiredReward))
            {
                return this._collectionQuestNotAcquiredDescription;
            }

            if(!collection.Completed)
            {
                return this._collectionIncompleteDescription;
            }

            return this._collectionCompleteDescription;
        }
    }

    public GameObject Object
    {
        get
        {
            return this._object;
        }
    }

    public int Amount
    {
        get
        {
            if(this.collectionAmountValueType == CollectionAmountValueTypeEnum.RemainingAmount)
            {
                // Example: Border 10 and value 6 give 10 - 6 - 1 = 3 before the reward is given,
                // or 4 if it was already given.
                return this.collection.Border - this.collection.GetValue() - (this.rewardAlreadyThrownWhenRewardScreenShown ? 0 : 1);
            }

            // Example: value 6 gives 7 before the reward is given, or 6 if it was already given.
            return this.collection.GetValue() + (this.rewardAlreadyThrownWhenRewardScreenShown ? 0 : 1);
        }
    }

    /// <summary>
    /// rewardProfile is fetched during awake because Description reads it.
    /// </summary>
    protected override IEnumerable AwakeEx()
    {
        return WaitAll(
            base.AwakeEx(),
            this.GetService(out rewardProfile)
        );
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        // Subscribing here and unsubscribing in OnDisableEx keeps a disabled provider from
        // receiving change events.
        this.collection.Changed += Collection_Changed;
    }
    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        this.collection.Changed -= Collection_Changed;
    }

    private void Collection_Changed(IDependencyObject obj)
    {
        this.SetChanged();
    }
}
