/*
 * Answers the pending consent request from a button in the consent scene, setting Ok when approve
 * is set and Error otherwise.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Tracker;
using UnityEngine;

namespace ZALVETIA.Tracker
{
    public class TrackerUserConsentButton : CSButton<Tracker>
    {
        [SerializeField] bool approve;

        protected override void OnClicked()
        {
            // Only the first click counts; once the Result leaves Pending, further clicks do
            // nothing.
            if (Tracker.ConsentResponse == null || Tracker.ConsentResponse.Result != CallResult.Pending)
                return;

            Tracker.ConsentResponse.Result = approve ? CallResult.Ok : CallResult.Error;
        }
    }
}
