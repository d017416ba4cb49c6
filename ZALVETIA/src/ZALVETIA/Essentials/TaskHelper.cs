using System.Threading.Tasks;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public static class TaskHelper
    {
        /// <summary>
        /// Waits the given unscaled seconds, resuming once per frame on the caller's context.
        /// </summary>
        public static async Task WaitForRealSeconds(float seconds)
        {
            float end = Time.realtimeSinceStartup + seconds;
            while (Time.realtimeSinceStartup < end)
            {
                await Task.Yield();
            }
        }
    }
}
