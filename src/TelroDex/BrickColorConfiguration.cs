using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// One LEGO colour: its LEGO colour id and the colour it is drawn with.
    /// </summary>
    [CreateAssetMenu(menuName = "TelroDex/BrickColorConfiguration")]
    public class BrickColorConfiguration : ScriptableObject
    {
        [SerializeField] int legoId;
        [SerializeField] Color color = Color.white;
        [SerializeField] string legoName;

        public int LegoId => legoId;
        public Color Color => color;
        /// <summary>
        /// The LEGO colour name; "LC_" + LegoName is its text id.
        /// </summary>
        public string LegoName => legoName;

        public override string ToString()
        {
            return $"{name} ({legoId})";
        }
    }
}
