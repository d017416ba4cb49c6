using UnityEngine;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Any objects attached with an instance of this survive AppRestarter.Restart.
    /// </summary>
	public class AppRestarterSurvivor : MonoBehaviour
	{
		/// <summary>
		/// Awake does not run on objects that start inactive, so those are not registered until
		/// first activated.
		/// </summary>
		void Awake () 
		{
			Registry<AppRestarterSurvivor>.AddDistinct(this);
		}

		void OnDestroy () 
		{
			Registry<AppRestarterSurvivor>.Remove(this);
	    }
	}
}
