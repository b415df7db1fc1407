/*
 * Static device queries. The current screen resolution and refresh rate are captured once, in the
 * static constructor, and a quality tier is chosen from memory sizes and the GPU name.
 */
using UnityEngine;

public static class DeviceInfo
{
	public static readonly int DefaultRefreshRate = 0;
	public static readonly int DefaultResolutionWidth = 0;
	public static readonly int DefaultResolutionHeight = 0;
	
	private static readonly string[] BAD_GPUS = new string[] { "Adreno (TM) 308", "Mali-T830" };

	static DeviceInfo()
	{
		DefaultRefreshRate = Screen.currentResolution.refreshRate;
		DefaultResolutionWidth = Screen.currentResolution.width;
		DefaultResolutionHeight = Screen.currentResolution.height;
	}

    public static QualityTierType QualityTier()
    {
        // Unity reports both sizes in megabytes, so 1536 MB of system memory or 512 MB of video
        // memory gives Low straight away.
        if (SystemInfo.systemMemorySize < 2048 || SystemInfo.graphicsMemorySize < 768)
            return QualityTierType.Low;

        // The GPU name must equal a listed entry exactly. Any other name falls through to High.
        foreach (string badGPU in DeviceInfo.BAD_GPUS)
        {
            if (SystemInfo.graphicsDeviceName.Equals(badGPU))
            {
                return QualityTierType.Low;
            }
        }

        return QualityTierType.High;
    }

    public static string GameVersionInfo()
    {
	    return "V" + Application.version;
    }
}
