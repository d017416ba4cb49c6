using UnityEngine;

namespace TelroDex
{
	/// <summary>
	/// Each physics step casts a ray straight down against the Brick layer. On a hit, the top beam
	/// ends at the hit plus topOffset, and the reflection is shown with its start moved to the hit
	/// plus reflectionOffset. On a miss, the top beam extends 1000 units and the reflection is
	/// hidden.
	/// </summary>
	public class Jungle_CaveDoorMechanism_NavigateLightRay : MonoBehaviour
	{
		#region PublicFields
		[SerializeField] private float topOffset;
		
		[SerializeField] private float reflectionOffset;
		
		[SerializeField] private LineRenderer topLightRay;
		
		[SerializeField] private LineRenderer reflectedLightRay;

		[SerializeField] private Transform reflectionHierarchy;

		[SerializeField] private Transform doorJewelPosition;
		#endregion
		
		
		#region PrivateFields
		private RaycastHit hitInfo;

		private int layerMask; 
		#endregion
		
		
		#region Unity Event Methods

		private void Awake()
		{
			layerMask = LayerMask.GetMask("Brick");
			// The jewel position is converted into this transform's local space; the reflected
			// beam's end is set only once here.
			reflectedLightRay.SetPosition(1, transform.InverseTransformPoint(doorJewelPosition.position));
			reflectionHierarchy.gameObject.SetActive(false);
		}
		
		private void FixedUpdate()
		{
			if (Physics.Raycast(transform.position, Vector3.down, out hitInfo, Mathf.Infinity, layerMask))
			{
				topLightRay.SetPosition(1, Vector3.down * (hitInfo.distance + topOffset));

				// The activeSelf checks avoid calling SetActive every step.
				if (!reflectionHierarchy.gameObject.activeSelf)
				{
					reflectionHierarchy.gameObject.SetActive(true);
				}

				reflectedLightRay.SetPosition(0, Vector3.down * (hitInfo.distance + reflectionOffset));
			}
			else
			{
				topLightRay.SetPosition(1, Vector3.down * 1000f);

				if (reflectionHierarchy.gameObject.activeSelf)
				{
					reflectionHierarchy.gameObject.SetActive(false);
				}
			}
		}
		#endregion
	}
}
