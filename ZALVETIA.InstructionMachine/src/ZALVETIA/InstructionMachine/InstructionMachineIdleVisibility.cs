/*
 * Shows an element only while its instruction machine is idle.
 */
using ZALVETIA.Essentials;

namespace ZALVETIA.InstructionMachine
{
	public class InstructionMachineIdleVisibility : Visibility<InstructionMachine>
	{
		protected override void OnServiceChanged()
		{
			base.OnServiceChanged();
			SetVisible(Source.Idle);
		}
	}
}
