/*
 * Empty component that Unity also runs in edit mode; it adds no behaviour.
 */
namespace TelroDex
{
	[UnityEngine.ExecuteInEditMode]
	public class AnchorAnimationPivot : UnityEngine.MonoBehaviour
	{
	}
}
