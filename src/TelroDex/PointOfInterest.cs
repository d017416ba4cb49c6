/*
 * Registers enabled points of interest in Registry<PointOfInterest> and exposes a Name cached from
 * the GameObject name during play.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// Order -200 makes Unity run it before default-order scripts.
    /// </summary>
    [DefaultExecutionOrder(-200)]
    public class PointOfInterest : InitializationBehaviour
    {
        public const string PoiNameWildcardKey = "[POI]";

        private string _name;
        /// <summary>
        /// Outside play mode the live GameObject name is returned; in play a blank cache is
        /// refilled from it.
        /// </summary>
        public string Name => !Application.isPlaying ? gameObject.name :
            string.IsNullOrWhiteSpace(_name) ? _name = gameObject.name : _name;

        protected override IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();
            _name = gameObject.name;
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            Registry<PointOfInterest>.AddDistinct(this);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            Registry<PointOfInterest>.Remove(this);
        }
    }
}
