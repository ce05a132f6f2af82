/*
 * Static events, each with a raise method that calls the subscribers only when there is at least
 * one, so raising with no listeners does nothing.
 */
using System;

namespace Core.Events
{
    public static class GeneralEvents
    {
        // The device back key.
        public static event Action SystemBackPressed;

        public static void SendSystemBackPressed()
        {
            if (SystemBackPressed != null)
            {
                SystemBackPressed();
            }
        }
    }

    public static class MarketEvents
    {
        public static event Action ProductsFetched;

        public static void SendProductsFetched()
        {
            if (ProductsFetched != null)
            {
                ProductsFetched();
            }
        }
    }
}
