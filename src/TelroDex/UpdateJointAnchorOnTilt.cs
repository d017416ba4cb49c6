/*
 * Each physics step, moves a joint's anchor radius units toward the side the object leans to, and
 * shifts the connected anchor by the same horizontal offset. When the object is exactly upright,
 * the anchor returns to the origin and the connected anchor to its starting value.
 */
using UnityEngine;

namespace TelroDex
{
	public class UpdateJointAnchorOnTilt : MonoBehaviour
	{
		[SerializeField]
		private float radius = 20.0f;

		private Joint joint;

		private Quaternion initialRotation;
		private Vector3 initialConnectedAnchor;

		private void Awake()
		{
			initialRotation = transform.localRotation;

			joint = GetComponent<Joint>();
			// Auto-configuration is turned off so the engine does not overwrite the
			// connectedAnchor values set in FixedUpdate.
			joint.autoConfigureConnectedAnchor = false;
			initialConnectedAnchor = joint.connectedAnchor;
		}

		private void FixedUpdate()
		{
			Vector3 forwardRelativeToUp = Vector3.ProjectOnPlane(transform.up, Vector3.up);
			if (forwardRelativeToUp.magnitude == 0.0f)
			{
				joint.anchor = new Vector3(0.0f, 0.0f, 0.0f);
				joint.connectedAnchor = initialConnectedAnchor;
			}
			else
			{
				Quaternion inverseInitialRotation = Quaternion.Inverse(initialRotation);
				Vector3 normalizedForwardRelativeToUp = inverseInitialRotation * forwardRelativeToUp;
				normalizedForwardRelativeToUp.Normalize();

				Vector3 anchor = new Vector3(normalizedForwardRelativeToUp.x * radius, 0, normalizedForwardRelativeToUp.z * radius);
				joint.anchor = anchor;
				Vector3 connectedAnchor = initialConnectedAnchor + transform.TransformDirection(anchor);
				// Keeping the starting height means the connected anchor only slides horizontally.
				connectedAnchor.y = initialConnectedAnchor.y;
				joint.connectedAnchor = connectedAnchor;
			}
		}

		private void OnDrawGizmosSelected()
		{
			
		}
	}
}
