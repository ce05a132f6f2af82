// Stand-in for the ads service: rewarded videos and interstitials are reported, never played.
using System;
using Core.Utils;

namespace Core.Ads
{
    public class AdsManager : MonoSingleton<AdsManager>
    {
        public enum VideoResult { Finished }

        public delegate bool CanShowIntersitialAtLocation(string location);

        private CanShowIntersitialAtLocation m_canShowInterstitial;
        private bool m_noAds;

        public bool CanShowUserRequestedAd(string placement)
        {
            return true;
        }

        public void ShowUserRequestedAd(Action<VideoResult> callback, string placement)
        {
            Console.WriteLine("Ad: rewarded video " + placement);
            if (callback != null)
            {
                callback(VideoResult.Finished);
            }
        }

        public void OnPurchasedNoAds()
        {
            m_noAds = true;
        }

        public void SetCanShowIntersitialAtLocationDelegate(CanShowIntersitialAtLocation canShow)
        {
            m_canShowInterstitial = canShow;
        }

        public void ShowInterstitial(string location, Action onClosed)
        {
            if (!m_noAds && (m_canShowInterstitial == null || m_canShowInterstitial(location)))
            {
                Console.WriteLine("Ad: interstitial " + location);
            }
            if (onClosed != null)
            {
                onClosed();
            }
        }
    }
}
