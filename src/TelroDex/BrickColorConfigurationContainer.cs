/*
 * An asset that lists brick colour configurations in inspector order and exposes them only as an
 * enumeration.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    [CreateAssetMenu(menuName = "TelroDex/BrickColorConfigurationContainer")]
    public class BrickColorConfigurationContainer : ScriptableObject
    {
        [SerializeField] List<BrickColorConfiguration> colors = new List<BrickColorConfiguration>();

        public IEnumerable<BrickColorConfiguration> Colors => colors;
    }
}
