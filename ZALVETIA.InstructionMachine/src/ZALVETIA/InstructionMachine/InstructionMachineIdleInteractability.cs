/*
 * Makes an element interactable only while its instruction machine is idle.
 */
using ZALVETIA.Essentials;

namespace ZALVETIA.InstructionMachine
{
	public class InstructionMachineIdleInteractability : Interactability<InstructionMachine>
	{
		protected override void OnServiceChanged()
		{
			base.OnServiceChanged();
			SetInteractable(Source.Idle);
		}
	}
}
