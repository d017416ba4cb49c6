using UnityEngine;

namespace Febucci.Attributes
{
    /// <summary>
    /// Allows to set the minimum value of a float field
    /// </summary>
    public class MinValueAttribute : PropertyAttribute
    {
        public float min;

        /// <summary>
        /// The lower limit is stored for an inspector drawer to apply; the attribute itself clamps
        /// nothing.
        /// </summary>
        public MinValueAttribute(float min)
        {
            this.min = min;
        }
    }

    /// <summary>
    /// Checks that a float is positive
    /// </summary>
    public class PositiveValueAttribute : PropertyAttribute { }

    /// <summary>
    /// Checks that a number is not zero
    /// </summary>
    public class NotZeroAttribute : PropertyAttribute { }

    /// <summary>
    /// Just some additional visual info for the "timeBtwnChars" value (in TypingEffect)
    /// </summary>
    public class CharsDisplayTimeAttribute : PropertyAttribute { }
}
