/*
 * Exposes the Ticks count of the source binding's SkillConfig, or 0 while unbound.
 */
using ZALVETIA.Essentials;

namespace TelroDex.Skills
{
	public class SkillConfigToTickAmountBinding : BindingToBinding<SkillConfig, int>
	{
		protected override int GetData()
		{
			if (!Source.IsBound)
			{
				return 0;
			}
			return Source.Data.Ticks;
		}
	}
}
