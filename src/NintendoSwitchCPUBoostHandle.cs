using UnityEngine;

public struct NintendoSwitchCPUBoostHandle : System.IDisposable
{
	bool valid;

	NintendoSwitchCPUBoostHandle(bool valid)
	{
		this.valid = valid;
	}

	public static NintendoSwitchCPUBoostHandle AcquireBoostHandle()
	{
#if CS_SWITCH
		return new NintendoSwitchCPUBoostHandle(UnityEngine.Switch.CPUBoostMode.Request(UnityEngine.Switch.CPUBoostModeType.FastBoot));
#else
		return new NintendoSwitchCPUBoostHandle(true);
#endif
	}

	public void Dispose()
	{
		if (!valid)
		{
			return;
		}
		valid = false;
	}
}
