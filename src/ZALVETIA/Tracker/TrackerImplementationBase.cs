/*
 * Declares the contract the Tracker system uses to reach each analytics backend, together with the
 * progression states passed to TrackProgress. The system reads Active and Initialized to decide
 * whether to skip an implementation or call Initialize before forwarding a call. The purchase
 * variants differ only in the store receipt data they carry.
 */
using System.Collections.Generic;

namespace ZALVETIA.Tracker
{
    public interface ITrackerImplementation
    {   
        int Queue_Ptr {get;set;}
        bool Active { get; }
        bool Initialized {get;}

        void Initialize (string buildVersion = null);
        void DeInitialize();
        /// <summary>
        /// A caller that omits the severity gets Error.
        /// </summary>
        void TrackLog (
            string message,
            string stackTrace,
            UnityEngine.LogType severity = UnityEngine.LogType.Error);
        void TrackEvent (string eventName);
        void TrackEvent (string eventName, float eventValue);
        void TrackEvent (string eventName, Dictionary<string, string> parameters);
        void TrackPurchase (string currencyCode, int amountInCents, string itemType, string itemId, string cartType, Dictionary<string, string> additionalInfo = null);
        void TrackPurchase_iOS (string currencyCode, int amountInCents, string itemType, string itemId, string cartType, string receipt, Dictionary<string, string> additionalInfo = null);
        void TrackPurchase_GooglePlay (string currencyCode, int amountInCents, string itemType, string itemId, string cartType, string receipt, string signature, Dictionary<string, string> additionalInfo = null);
        void TrackResourceReceived (string resourceType, float amount, string sourceItemID);
        void TrackResourceSpent (string resourceType, float amount, string purchasedItemID);
        void TrackProgress (ProgressionStatus status, string progressionContext1, string progressionContext2);
        void TrackScore (int score, string progressionContext1, string progressionContext2);
    }

    /// <summary>
    /// The values are passed through unchanged to each implementation's TrackProgress.
    /// </summary>
    public enum ProgressionStatus
    {
        Undefined,
        Start,
        Complete,
        Fail
    }
}
