/*
 * Lists the store products and their IDs. Both subscription products grant the same three VIP beat
 * item codes, and subscription status is asked of ProductManager.
 */
using System.Collections.Generic;
using Core.Utils;
using Evrario.Market;
using EvrarioObjects;

public class LooperProducts
{
    public const string NO_ADS = "looper_no_ads";
    public const string UNLOCK_ALL_LEVELS = "looper_unlock_all_levels";
    public const string SUBSCRIPTION_WEEKLY = "looper_vip_weekly";
    public const string SUBSCRIPTION_MONTHLY = "looper_vip_monthly";
    private static readonly string[] VIP_BEATS = { "vip_beat_1", "vip_beat_2", "vip_beat_3" };

    public List<Product> GetProducts()
    {
        // Each call builds a new list of new products; the two subscriptions share the same
        // VIP_BEATS array.
        return new List<Product>
        {
            new Product(NO_ADS, ProductManager.CATEGORY_NO_ADS),
            new Product(UNLOCK_ALL_LEVELS, ProductManager.CATEGORY_LEVELS),
            new Product(SUBSCRIPTION_WEEKLY, ProductManager.CATEGORY_SUBSCRIPTIONS, VIP_BEATS),
            new Product(SUBSCRIPTION_MONTHLY, ProductManager.CATEGORY_SUBSCRIPTIONS, VIP_BEATS)
        };
    }

    public static bool HasSubscriptionProduct()
    {
        return MonoSingleton<ProductManager>.Instance.HasPurchasedSubscription();
    }

    public static string GetSubscriptionMonthlyProductID()
    {
        return SUBSCRIPTION_MONTHLY;
    }

    public static string GetUnlockAllLevelsClientID()
    {
        return UNLOCK_ALL_LEVELS;
    }
}
