/*
 * Holds a serialized BoxCollider and integer height, and also runs in edit mode.
 */
using UnityEngine;

namespace TelroDex
{
	[ExecuteInEditMode]
	public class TopCollider : ZALVETIA.Essentials.InitializationBehaviour
	{
		[SerializeField]
		private BoxCollider topCollider;
		[SerializeField]
		private int topColliderHeight = 1;
	}
}
