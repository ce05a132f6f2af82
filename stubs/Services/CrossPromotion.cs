// Stand-in for the cross-promotion service: it has no promotions to show.
using System.Collections.Generic;
using Core.Utils;
using UnityEngine;

namespace Evrario
{
    public class CrossPromotionManager : MonoSingleton<CrossPromotionManager>
    {
        public bool CanShowCrossPromotionAtLocation(string location)
        {
            return false;
        }
    }
}

namespace CrossPromotion
{
    public class VisualDependency
    {
        public VisualDependency(bool active, GameObject target)
        {
        }
    }
}

public static class CrossPromotionLocations
{
    public const string AMBIENT = "ambient";
    public const string FEATURE = "feature";
    public const string SETTINGS = "settings";
    public const string INTERSTITIAL = "interstitial";
    public const string BOOT_INTERS = "boot_inters";
    public const string BANNER = "banner";
}

public class CrossPromotionAmbient : MonoBehaviour
{
    public void Init(string location, string locationName, List<CrossPromotion.VisualDependency> dependencies = null)
    {
    }
}

public static class CrossPromotionInterstitialPopup
{
    public static void ConfigureCrossPromotionAds(string location, string bootLocation)
    {
    }
}

public static class CrossPromotionBanner
{
    public static void ConfigureCrossPromotionBannerAds(string location)
    {
    }
}
