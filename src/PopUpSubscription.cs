/*
 * Subscription offer popups that report when Start has run, so LooperSubscriptionManager can hold
 * a show request until then. Closing hides the popup and reports it through UIEvents. The
 * full-screen variant adds purchase buttons, and closes itself only after a successful purchase.
 */
using UnityEngine;
using Core.Utils;
using Evrario.Market;

// Subscription offer popups: made once per session by LooperSubscriptionManager, hidden when closed and shown again later.
public class PopUpSubscription : PopupBase
{
    /// <summary>
    /// Static, so it is shared by both popup types; ShowSubPopup sets it and nothing here clears
    /// it.
    /// </summary>
    protected static bool s_shownThisSession;
    private bool m_started;

    public bool HasStarted
    {
        get { return m_started; }
    }

    protected override void Start()
    {
        base.Start();
        // Set after base.Start, so LooperSubscriptionManager.Show keeps returning false and
        // retrying until the base setup has run.
        m_started = true;
    }

    public void OnClosePressed()
    {
        gameObject.SetActive(false);
        UIEvents.SendSubscriptionClosed();
    }

    public static void ShowSubPopup()
    {
        s_shownThisSession = true;
        LooperSubscriptionManager.Instance.ShowSubPopup();
    }

    public static bool CheckCanShowRequirement()
    {
        return SubscriptionManager.Instance.GetSubscriptionEnabled() && !LooperProducts.HasSubscriptionProduct() && !s_shownThisSession;
    }
}

public class PopUpSubscriptionFullScreen : PopUpSubscription
{
    public static void ShowFullScreenPopUp()
    {
        LooperSubscriptionManager.Instance.ShowFullScreenPopUp();
    }

    public void OnSubscribeMonthPressed()
    {
        Buy(LooperProducts.GetSubscriptionMonthlyProductID());
    }

    public void OnSubsWeeklyPressed()
    {
        Buy(ProductManager.Instance.GetSubscriptionProductID());
    }

    private void Buy(string productID)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // While offline no purchase is attempted and the offer stays open.
            ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
            return;
        }
        ProductManager.Instance.BuyProduct(productID, (product, result) =>
        {
            if (result == ProductManager.PurchaseResult.SUCCESS)
            {
                // Any result other than SUCCESS leaves the popup open.
                OnClosePressed();
            }
        });
    }
}
