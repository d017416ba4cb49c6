using System;
using UnityEngine;

namespace ZALVETIA.GameSDK
{
    /// <summary>
    /// This interface needs to be implemented by all objects who are selectable.
    /// It contains the 'OnSelected'/'OnDeSelected' methods which need to be called
    /// when it is de/selected
    /// </summary>
    public interface ISelectableElement
	{
        void OnSelected();
        void OnDeSelected();
        
        /// <summary>
        /// Type of the input delegator used for this element.
        /// </summary>
        System.Type InputDelegatorType { get; }
    }
}
