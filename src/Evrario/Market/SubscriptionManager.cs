/*
 * Reads the subscription switch from the game settings and decides whether to show the full-screen
 * subscription pop-up. The shown flag is held only in memory, so it resets with each new session.
 */
using Core;
using Core.Utils;

namespace Evrario.Market
{
    public class SubscriptionManager : MonoSingleton<SubscriptionManager>
    {
        private bool m_fullScreenShown;

        public bool GetSubscriptionEnabled()
        {
            LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();
            // A missing settings object or a missing subscription section reads as disabled.
            return settings != null && settings.subscriptionSettings != null && settings.subscriptionSettings.enabled;
        }

        // Once per session, while subscriptions are on, the player has none, and enough days passed since install.
        public bool TryShowFullScreenPopUp()
        {
            if (m_fullScreenShown || !PopUpSubscription.CheckCanShowRequirement())
            {
                return false;
            }
            int days = MonoSingleton<UseStatsManager>.Instance.NumberOfDaysSinceInstallIgnoringTime();
            // With a setting of 3, installs that are 0 to 2 days old return false.
            if (days < LooperGameSettingsManager.Instance.GetGameSettings().subscriptionSettings.showSubscriptionButtonAfterXDays)
            {
                return false;
            }
            // The flag is set before the pop-up opens, so any later call in this session returns
            // false.
            m_fullScreenShown = true;
            PopUpSubscriptionFullScreen.ShowFullScreenPopUp();
            return true;
        }
    }
}
