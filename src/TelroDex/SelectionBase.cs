using JetBrains.Annotations;
using UnityEngine;


namespace TelroDex
{
	// This component is used to indicate to the Editor which GameObject in a prefab should be highlighted
	// when a child object is clicked on in the SceneView.
	
	[SelectionBase]
	public class SelectionBase : MonoBehaviour
	{
	}
}
