/*
 * Holds a CPU boost handle for as long as the component is enabled, acquiring one on each enable
 * and disposing it on each disable.
 */
using ZALVETIA.Essentials;

public class NintendoSwitchCPUBoostHandleOnEnableDisable : InitializationBehaviour
{
	NintendoSwitchCPUBoostHandle handle;

	protected override void OnEnableEx()
	{
		base.OnEnableEx();
		handle = NintendoSwitchCPUBoostHandle.AcquireBoostHandle();
	}

	protected override void OnDisableEx()
	{
		base.OnDisableEx();
		handle.Dispose();
	}
}
