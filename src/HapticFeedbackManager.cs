/*
 * Haptics are created by name and write that name to the console when triggered. They skip this
 * only when the saved setting is off and ignoreSetting is false. The setting is read from save
 * data on every trigger, so a call to SetHapticEnable takes effect immediately.
 */
using System;
using Core.Utils;

// Vibration feedback, saved on or off (on by default); the stand-in device prints each one.
public class HapticFeedbackManager : MonoSingleton<HapticFeedbackManager>
{
    public class Haptic
    {
        private string m_name;

        public Haptic(string name)
        {
            m_name = name;
        }

        public void Trigger(bool ignoreSetting = false)
        {
            if (ignoreSetting || Instance.HapticEnabled)
            {
                Console.WriteLine("Haptic: " + m_name);
            }
        }
    }

    public static readonly Haptic SELECTION_HAPTIC = new Haptic("selection");
    public static readonly Haptic MEDIUM_IMPACT_HAPTIC = new Haptic("medium impact");

    private const string HAPTIC_ENABLED = "haptic_enabled";

    public bool HapticEnabled
    {
        get { return SaveDataManager.GetBool(HAPTIC_ENABLED, true); }
    }

    public void SetHapticEnable(bool enabled)
    {
        SaveDataManager.SetBool(HAPTIC_ENABLED, enabled);
    }

    public bool DeviceSupportsHaptic()
    {
        // Support is reported on every device.
        return true;
    }
}
