/*
 * A play looks up the item by id across all categories and creates a new GameObject with an
 * AudioSource and an AudioObject. It hands the AudioObject the item volume times the caller's
 * volume and the category name, then starts the clip either now or after a delay. Every public
 * call is static and goes through the singleton instance. Without an instance, the calls return
 * null or 0, or do nothing. A change to a category's volume is pushed to the live AudioObjects of
 * that category through ApplyVolume.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.AudioToolkit
{
    /// <summary>
    /// Plays audio items by id. Each item belongs to a category whose volume scales it, and every
    /// play spawns an AudioObject (a GameObject with an AudioSource) at a position or under a parent.
    /// </summary>
    public class AudioController : SingletonMonoBehaviour<AudioController>
    {
        [Serializable]
        public class AudioItem
        {
            public string Name;
            public AudioClip clip;
            public float Volume = 1f;
        }

        [Serializable]
        public class AudioCategory
        {
            public string Name;
            public float Volume = 1f;
            public List<AudioItem> AudioItems = new List<AudioItem>();
        }

        [SerializeField] private List<AudioCategory> categories = new List<AudioCategory>();

        /// <summary>
        /// Plays at the parent's position and follows it.
        /// </summary>
        public static AudioObject Play(string audioID, Transform parentObj) => Play(audioID, parentObj, 1f, 0f, 0f);

        public static AudioObject Play(string audioID, Transform parentObj, float volume, float delay, float startTime)
        {
            // Without a parent, the sound plays at the world origin and has nothing to follow.
            Vector3 position = parentObj != null ? parentObj.position : Vector3.zero;
            return PlayAt(audioID, position, parentObj, AudioChannelType.Auto, volume, delay, startTime);
        }

        public static AudioObject Play(string audioID, Vector3 worldPosition, Transform parentObj = null, AudioChannelType channel = AudioChannelType.Auto)
        {
            return PlayAt(audioID, worldPosition, parentObj, channel, 1f, 0f, 0f);
        }

        public static AudioObject Play(string audioID, AudioChannelType channel)
        {
            return PlayAt(audioID, Vector3.zero, null, channel, 1f, 0f, 0f);
        }

        /// <summary>
        /// Null, with a warning, when there is no controller or no item with this id.
        /// </summary>
        private static AudioObject PlayAt(string audioID, Vector3 worldPosition, Transform parentObj, AudioChannelType channel, float volume, float delay, float startTime)
        {
            // Checked first, so a call made while no controller exists logs a warning instead of
            // throwing.
            if (!DoesInstanceExist())
            {
                Debug.LogWarning("No AudioController found to play " + audioID);
                return null;
            }

            AudioCategory category = null;
            // The first item with a matching name wins, with categories searched in list order, so
            // a duplicate name in a later category is never found.
            AudioItem item = Instance.FindItem(audioID, out category);
            if (item == null)
            {
                Debug.LogWarning("Audio item " + audioID + " not found");
                return null;
            }

            var go = new GameObject("AudioObject " + audioID);
            go.transform.position = worldPosition;
            // Parenting keeps the world position, so the sound starts at worldPosition, then moves
            // with the parent and is destroyed along with it.
            if (parentObj != null)
                go.transform.SetParent(parentObj, true);

            var source = go.AddComponent<AudioSource>();
            var audioObject = go.AddComponent<AudioObject>();
            // The AudioObject receives item volume times caller volume, e.g. 0.5 times 0.8 gives
            // 0.4. It also receives the category name that SetCategoryVolume matches on.
            audioObject.Setup(audioID, category.Name, channel, item.Volume * volume, source);
            source.clip = item.clip;
            // Playback begins startTime seconds into the clip.
            source.time = startTime;
            // A delay of zero or less plays at once.
            if (delay > 0f)
                source.PlayDelayed(delay);
            else
                source.Play();
            return audioObject;
        }

        private AudioItem FindItem(string audioID, out AudioCategory category)
        {
            // A linear search over every item of every category runs on each play.
            foreach (AudioCategory c in categories)
            {
                foreach (AudioItem item in c.AudioItems)
                {
                    if (item.Name == audioID)
                    {
                        category = c;
                        return item;
                    }
                }
            }
            category = null;
            return null;
        }

        private static AudioCategory FindCategory(string name)
        {
            if (!DoesInstanceExist())
                return null;
            // Names match by ordinal equality, and the first matching category is used.
            AudioCategory category = Instance.categories.Find(c => c.Name == name);
            if (category == null)
                Debug.LogWarning("Audio category " + name + " not found");
            return category;
        }

        public static float GetCategoryVolume(string name)
        {
            AudioCategory category = FindCategory(name);
            // A missing category or controller reads as volume 0, which a caller cannot tell apart
            // from a muted category.
            return category == null ? 0f : category.Volume;
        }

        /// <summary>
        /// Sounds of the category that are playing follow the new volume at once.
        /// </summary>
        public static void SetCategoryVolume(string name, float volume)
        {
            AudioCategory category = FindCategory(name);
            if (category == null)
                return;
            category.Volume = volume;
            // FindObjectsOfType scans the scene on every call and skips inactive objects, so
            // disabled AudioObjects of the category are not updated here.
            foreach (AudioObject audioObject in FindObjectsOfType<AudioObject>())
            {
                if (audioObject.category == name)
                    audioObject.ApplyVolume();
            }
        }
    }
}
