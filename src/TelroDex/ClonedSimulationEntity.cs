/*
 * On enable, calls Spawn and unfreezes every child rigidbody, inactive ones included, if
 * simulation has started; otherwise keeps them kinematic.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Serialization;
using ZALVETIA.GameSDK;
using Cinemachine;


namespace TelroDex
{
	public class ClonedSimulationEntity : InitializationBehaviour
	{
		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			if (ConsistentServicesStepper.SimulationStarted)
			{
				Spawn();
				GetComponentsInChildren<Rigidbody>(true).ForEach(x => x.isKinematic = false);
			}
			else
			{
				GetComponentsInChildren<Rigidbody>(true).ForEach(x => x.isKinematic = true);
			}
		}

		public virtual void Spawn()
		{
		}
		
		public virtual void Despawn()
		{
		}
	}
}
