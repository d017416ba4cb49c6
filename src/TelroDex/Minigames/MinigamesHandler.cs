/*
 * Singleton that keeps the persistent state of minigames in the minigames profile. Once the
 * profile service is available, it listens for minigames being registered and restores each one's
 * saved bytes. The static methods save or reset a minigame through the single instance. Minigames
 * that do not implement IMinigame_PersistentData are ignored throughout.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex.Minigames
{
    public class MinigamesHandler : SingletonInitializationBehaviour<MinigamesHandler>
    {
        [Injected]
        private MinigamesProfile minigamesProfile;

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out this.minigamesProfile));
            // Subscribed only after the profile has been obtained, so restoring never runs without
            // it.
            Registry<AMinigame>.ElementAdded += this.Minigame_Added;
        }

        protected override void OnDestroyEx()
        {
            base.OnDestroyEx();
            Registry<AMinigame>.ElementAdded -= this.Minigame_Added;
        }

        public static void SaveMinigame(AMinigame minigame)
        {
            instance._SaveMinigame(minigame);
        }

        /// <summary>
        /// Stores null for the id, so the next registration finds no data and skips restoring.
        /// </summary>
        public static void DEBUGONLY_ClearMinigameData(AMinigame minigame)
        {
            instance._ResetMinigame(minigame);
        }
        
        private void _SaveMinigame(AMinigame minigame)
        {
            if (!(minigame is IMinigame_PersistentData persistentMinigame))
                return;

            this.minigamesProfile.SetPersistentMinigameData(persistentMinigame.Id, persistentMinigame.Serialize());
        }
        
        private void _ResetMinigame(AMinigame minigame)
        {
            if (!(minigame is IMinigame_PersistentData persistentMinigame))
                return;

            this.minigamesProfile.SetPersistentMinigameData(persistentMinigame.Id, null);
        }
        
        private void Minigame_Added(AMinigame minigame)
        {
            if (!(minigame is IMinigame_PersistentData persistentMinigame))
                return;

            var restoreData = this.minigamesProfile.GetPersistentMinigameData(persistentMinigame.Id);
            // With no saved entry, or one cleared by the reset, the minigame stays as created.
            if (restoreData == null)
                return;

            persistentMinigame.Deserialize(restoreData);
        }
    }
}
