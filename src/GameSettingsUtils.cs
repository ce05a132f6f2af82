using System;
using Core.Ads;
using Core.Utils;
using Evrario.Market;

// The game's rules for interstitial ads.
public class GameSettingsUtils : MonoSingleton<GameSettingsUtils>
{
    public static void ShowGameInterstitial(string location, Action onClosed)
    {
        MonoSingleton<AdsManager>.Instance.ShowInterstitial(location, onClosed);
    }

    // No interstitials until the tutorial is completed, nor once no-ads is owned.
    public bool CanShowInterstitialAtLocation(string location)
    {
        return SaveDataManager.GetBool("tutorial_completed", false) && !MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds();
    }
}
