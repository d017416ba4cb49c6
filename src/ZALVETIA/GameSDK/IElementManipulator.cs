/*
 * An element manipulator identified by a string, which reports whether it is busy and can be
 * cancelled.
 */
using UnityEngine;

namespace ZALVETIA.GameSDK
{
	public interface IElementManipulator
	{
        string ManipulatorIdentifier { get; }
		bool IsManipulating { get; }
		void Cancel();
	}
}
