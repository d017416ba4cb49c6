using UnityEngine;

namespace TelroDex
{
	/// <summary>
	/// Each physics step casts a ray down against the Brick layer in the construction physics scene
	/// and stretches the line to the hit. When the hit belongs to a SimulatedBrick whose name
	/// contains jewelBrickName, it hides the switch top and pushes the switch box down. It also
	/// activates the centerpiece found under the brick's rigidbody.
	/// </summary>
	public class Spot_Jungle_CaveDoorMechanism_LightRay : MonoBehaviour
	{
		#region PublicFields

		[SerializeField] private string jewelBrickName;
        
		[SerializeField] private GameObject switchTop;

		[SerializeField] private Rigidbody switchBox;

		[SerializeField] private LineRenderer line;
		#endregion
		
		
		#region PrivateFields
		private RaycastHit hitInfo;

		private int layerMask; 
		#endregion
		
		
		#region Unity Event Methods

		private void Awake()
		{
			layerMask = LayerMask.GetMask("Brick");
		}
		
		private void FixedUpdate()
		{
			if (ConstructionSpotPhysicsHandler.PhysicsScene.Raycast(transform.position, Vector3.down, out hitInfo, Mathf.Infinity, layerMask))
			{
				line.SetPosition(1, Vector3.down * hitInfo.distance);
				
				var brick = hitInfo.collider.gameObject.GetComponentInParent<SimulatedBrick>();

				if (brick != null && brick.name.Contains(jewelBrickName))
				{
					switchTop.SetActive(false);
					switchBox.AddForce(Vector3.down * 10f);

					var centerpiece = brick.GetComponentInParent<Rigidbody>().GetComponentInChildren<Spot_Jungle_CaveDoorMechanism_Centerpiece>();
					
					if (centerpiece != null)
					{
						centerpiece.Activate();
					}

					// Disabling stops further raycasts, so the switch triggers only once.
					enabled = false;
				}
			}
		}
		#endregion
	}
}
