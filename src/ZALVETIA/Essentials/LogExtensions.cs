using UnityEngine;

namespace ZALVETIA.Essentials
{
    public static class LogExtensions
    {
        /// <summary>
        /// Logs the message prefixed with the sender's type; a UnityEngine.Object sender becomes the
        /// log entry's context.
        /// </summary>
        public static void Log(this object sender, string message)
        {
            Debug.Log("[" + sender.GetType().Name + "] " + message, sender as Object);
        }
    }
}
