/*
 * Base class for tracker backends, stored as Unity assets and listed on the Tracker system, which
 * calls them through ITrackerImplementation. The class itself only prepares raw Unity log output.
 * It drops ignored prefixes, appends the stack trace and optional device info, and caps the size
 * before passing the text to the abstract two-argument TrackLog. Every other tracking call is left
 * to subclasses, which are expected to set Initialized when Initialize runs so the system does not
 * initialize them again.
 */
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;

namespace ZALVETIA.Tracker
{
    public abstract class ATrackerImplementation : ScriptableObject, ITrackerImplementation {
        /// <summary>
        /// Read through Active. The Tracker system skips an inactive implementation entirely,
        /// including its lazy initialization.
        /// </summary>
        [SerializeField] bool _active = true;
        [SerializeField] bool addDeviceInfosToErrorLog;
        /// <summary>
        /// A log is dropped when StartsWithFast holds for its text and any entry here; a null list
        /// filters nothing.
        /// </summary>
        [SerializeField] List<string> ignoreLogs;      

        public abstract bool Initialized {get; protected set;}

        public abstract void Initialize (string buildVersion = null);
        public abstract void DeInitialize();
        public int Queue_Ptr {get;set;}

        public bool Active
        {
            get
            {
                return _active;
            }
        }



        /// <summary>
        /// The stack trace goes in first and the device info last, so truncation cuts the message
        /// or its stack but never the device info.
        /// </summary>
        public void TrackLog(string logString, string stackTrace, LogType type)
        {
            if (ignoreLogs != null && ignoreLogs.Any(x => logString.StartsWithFast(x)))
                return;
                
            if (!string.IsNullOrEmpty(stackTrace))
            {
                logString = logString + "\n--- Stack ---\n" + stackTrace;                
            }

            string info = "";

            if(addDeviceInfosToErrorLog)
            {
                info = "\nDevice: " + SystemInfo.deviceModel + " OS: " + SystemInfo.operatingSystem + " " + Application.systemLanguage.ToString();
            }

            // Keeps the final text within 2048 characters. For example, 100 characters of device
            // info leave 1948 for message and stack, so the text is cut to 1948 and reaches 2048
            // after info is appended; without device info the limit is the full 2048.
            var endLength = 2048 - info.Length;
            if(logString.Length > endLength)
                logString = logString.Substring(0, endLength);

            logString += info;

            // Hands the prepared text to the backend-specific overload.
            TrackLog(logString, type);
        }

        public abstract void TrackLog (string logMessage, LogType type);
        public abstract void TrackEvent (string eventName);
        public abstract void TrackEvent (string eventName, float eventValue);
        public abstract void TrackEvent (string eventName, Dictionary<string, string> parameters);
        public abstract void TrackProgress (ProgressionStatus status, string progressionContext1, string progressionContext2);
        public abstract void TrackPurchase (string currencyCode, int amountInCents, string itemType, string itemId, string cartType, Dictionary<string, string> additionalInfo = null);
        public abstract void TrackPurchase_GooglePlay (string currencyCode, int amountInCents, string itemType, string itemId, string cartType, string receipt, string signature, Dictionary<string, string> additionalInfo = null);
        public abstract void TrackPurchase_iOS (string currencyCode, int amountInCents, string itemType, string itemId, string cartType, string receipt, Dictionary<string, string> additionalInfo = null);
        public abstract void TrackResourceReceived (string resourceType, float amount, string sourceItemID);
        public abstract void TrackResourceSpent (string resourceType, float amount, string purchasedItemID);
        public abstract void TrackScore (int score, string progressionContext1, string progressionContext2);


        /// <summary>
        /// A no-op by default; subclasses can override it.
        /// </summary>
        internal virtual void OptOut()
        {
        }
    }
}
