using System.Collections.Generic;
using TelroDex;
using TMPro;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    /// <summary>
    /// Shows the speech labels of points of interest in the world: one text object per label under
    /// this object, kept at its anchor (the point itself when the anchor is missing).
    /// </summary>
    public class WorldUIHandler : InitializationBehaviour
    {
        private class SpeakingPoi
        {
            public PointOfInterest poi;
            public Transform anchor;
            public TMP_Text label;
        }

        private readonly List<SpeakingPoi> _speakingPois = new List<SpeakingPoi>();

        /// <summary>
        /// Adds a label; a point may speak more than one.
        /// </summary>
        public void AddSpeakingPoi(PointOfInterest poi, string text, Transform anchor)
        {
            var label = new GameObject(poi.Name).AddComponent<TextMeshProUGUI>();
            label.transform.SetParent(transform, false);
            label.text = text;
            _speakingPois.Add(new SpeakingPoi { poi = poi, anchor = anchor, label = label });
            Follow(_speakingPois[_speakingPois.Count - 1]);
        }

        /// <summary>
        /// Replaces the point's labels by this one.
        /// </summary>
        public void SetSpeakingPoi(PointOfInterest poi, string text, Transform anchor)
        {
            RemoveSpeakingPoi(poi);
            AddSpeakingPoi(poi, text, anchor);
        }

        public void RemoveSpeakingPoi(PointOfInterest poi)
        {
            for (int i = _speakingPois.Count - 1; i >= 0; i--)
            {
                if (_speakingPois[i].poi == poi)
                {
                    Remove(i);
                }
            }
        }

        public void ClearAll()
        {
            for (int i = _speakingPois.Count - 1; i >= 0; i--)
            {
                Remove(i);
            }
        }

        private void LateUpdate()
        {
            for (int i = _speakingPois.Count - 1; i >= 0; i--)
            {
                // A label whose point is gone goes with it.
                if (_speakingPois[i].poi == null)
                {
                    Remove(i);
                }
                else
                {
                    Follow(_speakingPois[i]);
                }
            }
        }

        private void Follow(SpeakingPoi speakingPoi)
        {
            var anchor = speakingPoi.anchor != null ? speakingPoi.anchor : speakingPoi.poi.transform;
            speakingPoi.label.transform.position = anchor.position;
        }

        private void Remove(int index)
        {
            Destroy(_speakingPois[index].label.gameObject);
            _speakingPois.RemoveAt(index);
        }
    }
}
