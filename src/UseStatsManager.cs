using System;
using Core.Utils;

// Days of use, counted from the install day saved the first time it is asked for.
public class UseStatsManager : MonoSingleton<UseStatsManager>
{
    private const string INSTALL_DAY = "install_day";

    public int NumberOfDaysSinceInstallIgnoringTime()
    {
        int today = (int)(DateTime.Now.Date - DateTime.UnixEpoch).TotalDays;
        int installDay = SaveDataManager.GetInt(INSTALL_DAY, -1);
        if (installDay < 0)
        {
            installDay = today;
            SaveDataManager.SetInt(INSTALL_DAY, today);
        }
        return today - installDay;
    }
}
