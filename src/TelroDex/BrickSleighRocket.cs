/*
 * Each rocket looks for a Rigidbody above it once it sits at least two levels down the hierarchy.
 * It then casts a ray downward against the Brick layer in the construction physics scene. On a
 * hit, it marks itself blocked, hides its effects and disables itself. Otherwise it finds or adds
 * a BrickSleighLifter on that body and registers with it. After registration it only watches
 * whether its nearest parent Rigidbody changes.
 */
using UnityEngine;

namespace TelroDex
{
	public class BrickSleighRocket : MonoBehaviour
	{
		#region PublicFields

		public bool isBlocked { get; private set; }
		#endregion
		
		
		#region PrivateFields

		[SerializeField] private float minCenterOfMassDeviation;
		
		[SerializeField] private float maxCenterOfMassDeviation;

		[SerializeField] private float antiGravityForce;

		[SerializeField] private float maxAntiGravityForce;

		[SerializeField] private float hoverHeight;

		[SerializeField] private Transform raycastOrigin;
        
		[SerializeField] private GameObject fxParent;

		private float rocketJetDistance = 96;
		
		private Rigidbody parentRigidbody;

		private RaycastHit hitInfo;

		private int layerMask; 
		#endregion
		
		
		#region Unity Event Methods

		private void Awake()
		{
			layerMask = LayerMask.GetMask("Brick");
			isBlocked = false;
		}
		
		private void FixedUpdate()
		{
			if (parentRigidbody == null)
			{
				if (transform.parent != null && transform.parent.parent != null)
				{
					parentRigidbody = transform.GetComponentInParent<Rigidbody>();
				}

				if (parentRigidbody != null && !isBlocked)
				{
					if (ConstructionSpotPhysicsHandler.PhysicsScene.Raycast(raycastOrigin.position, Vector3.down * rocketJetDistance, out hitInfo, Mathf.Infinity, layerMask))
					{
						isBlocked = true;
						fxParent.SetActive(false);
						enabled = false;
					}
					else
					{
						var lifter = parentRigidbody.GetComponent<BrickSleighLifter>();

						if (lifter == null)
						{
							lifter = parentRigidbody.gameObject.AddComponent<BrickSleighLifter>();
						}

						// Only the first registering rocket configures the lifter and hands it the
						// rigidbody.
						if (lifter.hoverHeight < 0)
						{
							lifter.SetValues(minCenterOfMassDeviation, maxCenterOfMassDeviation, hoverHeight);
							lifter.rigidbody = parentRigidbody;
						}

						lifter.AddRocket(this, maxAntiGravityForce);
					}
				}
			}
			else
			{
				// Hides effects once the rocket has been moved under a different body.
				if (parentRigidbody != transform.GetComponentInParent<Rigidbody>())
				{
					//Directly destroying the object could mess up point accumulation
					fxParent.SetActive(false);		
				}
			}
		}
		#endregion
		
		
		#region Public Methods

		public float GetAntiGravityForce()
		{
            return antiGravityForce;
        }
        #endregion
    }
}
