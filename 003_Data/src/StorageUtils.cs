/// <summary>
/// Always returns the fixed value 1000; nothing is read from the device.
/// </summary>
public static class StorageUtils
{
    public static float GetFreeStorage()
    {
        return 1000;
    }
}
