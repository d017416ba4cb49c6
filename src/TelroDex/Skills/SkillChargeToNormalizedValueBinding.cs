/*
 * Turns the source charge into a fraction of the current skill's TotalCharge, for example 3 of 6
 * gives 0.5, and returns 0 while either binding is unbound. A TotalCharge of 0 makes the float
 * division give Infinity, or NaN for 0/0.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex.Skills
{
	public class SkillChargeToNormalizedValueBinding : BindingToBinding<float, float>
	{
		[Injected] private IBinding<SkillConfig> currentSkillConfigBinding;
		[SerializeField] private string currentSkillConfigBindingName;

		protected override IEnumerable AwakeEx()
		{
			yield return InitializationBehaviour.WaitAll(
				base.AwakeEx(),
				GetService(out currentSkillConfigBinding, currentSkillConfigBindingName, registerOnChange: true));
		}
		protected override float GetData()
		{
			if (!Source.IsBound)
			{
				return 0;
			}
			if(!currentSkillConfigBinding.IsBound)
			{
				return 0;
			}
			return Source.Data / currentSkillConfigBinding.Data.TotalCharge;
		}
	}
}
