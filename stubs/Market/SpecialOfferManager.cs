// Stand-in for the store special offers service: there are no offers.
using Core.Utils;

namespace Evrario.Market
{
    public class SpecialOfferManager : MonoSingleton<SpecialOfferManager>
    {
        public bool TryShowSpecialOfferAtLocation(string location, bool showAfterInterstitial)
        {
            return false;
        }
    }
}
