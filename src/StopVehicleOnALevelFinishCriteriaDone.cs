/*
 * Keeps the vehicle's brake in step with whether the level finish criteria are achieved, and
 * listens to the criteria's Changed event only while this component is enabled.
 */
using ZALVETIA.Essentials;
using TelroDex;

public class StopVehicleOnALevelFinishCriteriaDone : InitializationBehaviour {

	[UnityEngine.SerializeField]
	ALevelFinishCriteria levelFinishCriteria;

	[UnityEngine.SerializeField]
	TelroDex.Vehicle vehicle;

	protected override void OnEnableEx ()
	{
		base.OnEnableEx ();

		levelFinishCriteria.Changed += LevelFinishCriteria_Changed;
	}

	protected override void OnDisableEx ()
	{
		base.OnDisableEx ();

		levelFinishCriteria.Changed -= LevelFinishCriteria_Changed;
	}

	void LevelFinishCriteria_Changed (ZALVETIA.Essentials.IDependencyObject obj)
	{
		// Mirrors the value both ways, so the brake releases again if Achieved turns back to
		// false.
		vehicle.IsBraking = levelFinishCriteria.Achieved;
	}
}
