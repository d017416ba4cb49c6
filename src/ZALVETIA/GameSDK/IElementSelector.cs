using UnityEngine;


namespace ZALVETIA.GameSDK
{
    /// <summary>
    /// The ElementSelector interface establishes the public properties Active and Priority.
    /// </summary>
    public interface IElementSelector
    {
        bool Active { get; }
        /// <summary>
        /// An unsigned priority, so it is never negative.
        /// </summary>
        uint Priority { get; }
    }
}
