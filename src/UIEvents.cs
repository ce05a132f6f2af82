/*
 * Static events for UI moments; each Send method raises its event only when a handler is attached,
 * so sending with no listeners does nothing.
 */
using System;

public static class UIEvents
{
    public static event Action SubscriptionClosed;
    public static event Action XPRewardClosed;
    public static event Action<InventoryItemAccessor> ItemEquipped;

    public static void SendSubscriptionClosed()
    {
        if (SubscriptionClosed != null)
        {
            SubscriptionClosed();
        }
    }

    public static void SendXPRewardClosed()
    {
        if (XPRewardClosed != null)
        {
            XPRewardClosed();
        }
    }

    public static void SendItemEquipped(InventoryItemAccessor item)
    {
        if (ItemEquipped != null)
        {
            ItemEquipped(item);
        }
    }
}
