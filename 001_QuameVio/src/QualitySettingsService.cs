using UnityEngine;

public static class QualitySettingsService
{
	// Devices with less than 2 GB of memory get the reduced effects.
	private const int LowEndMemoryMegabytes = 2048;

	public static bool IsLowEndDevice
	{
		get { return SystemInfo.systemMemorySize < LowEndMemoryMegabytes; }
	}
}
