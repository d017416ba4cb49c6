/*
 * A minifigure definition asset holding an id, a visual prefab, a localized display name and
 * optional per-mood settings.
 */
using System;
using ZALVETIA.Essentials;
using UnityEngine;

public class Minifigure : ScriptableObject
{
    public enum Moods
    {
        Neutral,
        Nervous,
        Angry
    }

    [Serializable]
    public class MoodSettings
    {
        /// <summary>
        /// When this override is blank, consumers such as the mood-to-audio binding fall back to
        /// their own defaults.
        /// </summary>
        public string TalkingAudioLoopOverride => _talkingAudioLoopOverride;

        [SerializeField] private string _talkingAudioLoopOverride;
    }

    public string Id => _id;
    public GameObject VisualPrefab => _visualPrefab;
    /// <summary>
    /// The name is looked up through Localizer on every read, so it follows the active language.
    /// </summary>
    public string Name => Localizer.Text(_nameLokaKey); 

    /// <summary>
    /// A mood can be missing from this map, and readers must handle that case.
    /// </summary>
    public GenericDictionary<Moods, MoodSettings> MoodsSettings => _moodsSettings;

    [SerializeField] private string _id;
    [SerializeField] private GameObject _visualPrefab;
    [SerializeField] private string _nameLokaKey;
    [SerializeField] private GenericDictionary<Moods, MoodSettings> _moodsSettings = new GenericDictionary<Moods, MoodSettings>();
}
