// Stand-in for outside SDKs: Facebook and GameAnalytics, and the SDK namespaces callers import but do not use.
namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class FB
    {
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }
    }
}

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void Initialize()
        {
        }
    }
}

namespace ObjectID { }
namespace JSON { }
namespace Tracking { }
namespace EvrarioCrossPromo { }
namespace Evrario.Data { }
namespace Evrario.Items { }
