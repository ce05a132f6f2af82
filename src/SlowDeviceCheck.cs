// Measures whether the device is too slow for the full effects; this project leaves the check off.
public static class SlowDeviceCheck
{
    public static bool IsCheckNeeded()
    {
        return false;
    }

    public static void StartCheck()
    {
    }
}
