/*
 * Drives the in-game VIP subscription popup. It fills the popup's texts from localised strings and
 * server settings, shows the monthly button only when that product is known, and starts a weekly
 * or monthly purchase when a button is pressed. Each button press sends one vip_in_game_popup
 * analytics event with exactly one of three flags set to 1. The close button or a successful
 * purchase closes the popup and calls the stored callback with 0. The static CheckLooperShowPopUp
 * decides from saved counters and server settings whether a given call shows the popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using UI;
using Core.Analytics;
using Evrario.Market;
using UnityEngine.UI;
using Core.Localisation;
using Core.Utils;
using Core.Audio;
using EvrarioObjects;

public class LooperPopUpSubscription : PopUpSubscription
{
    /// <summary>
    /// Only formatted into the VIP beats text during Start.
    /// </summary>
    public static int NUMBER_OF_BEATS_IN_VIP = 3;
    [Header("Child Properties")]
    [SerializeField] private GameObject m_subMonthButton;
    [SerializeField] private Text m_subMonthButtonTextSubsLength;
    [SerializeField] private Text m_subMonthButtonTextSubsCost;
    [SerializeField] private Text m_VIPBeatText;
    [SerializeField] private Text m_specialLevels;

    protected override void Start()
    {
        base.Start();

        m_VIPBeatText.text = String.Format(TextManager.Get("SubscriptionPopup.VIPBeats"), NUMBER_OF_BEATS_IN_VIP);
        LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();

        m_specialLevels.text = String.Format(TextManager.Get("SubscriptionPopup.VIPAllLevels"), settings.looperSubscriptionSettings.numberOfSpecialLevels);
        ConfigMonthSubButton();

        // Start ends by hiding the popup, so it stays inactive until it is shown again.
        gameObject.SetActive(false);
    }

    private void ConfigMonthSubButton()
    {
        LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();
        string subscriptionMonthlyProductID = LooperProducts.GetSubscriptionMonthlyProductID();

        // A null or empty product id, or an id that ProductManager can't resolve to a product,
        // hides the monthly button instead of showing a blank price.
        if (subscriptionMonthlyProductID != null && subscriptionMonthlyProductID != "")
        {
            var monthlyProduct = ProductManager.Instance.GetProductWithClientID(subscriptionMonthlyProductID);
            if (monthlyProduct != null)
            {
                m_subMonthButtonTextSubsLength.text = string.Format(TextManager.Get("SubscriptionPopup.CostMonth"), settings.looperSubscriptionSettings.subscriptionLengthMonthly);
                m_subMonthButtonTextSubsCost.text = monthlyProduct.localizedPrice;
                m_subMonthButton.SetActive(true);
            }
            else
            {
                m_subMonthButton.SetActive(false);
            }
        }
        else
        {
            m_subMonthButton.SetActive(false);
        }
    }

    public void OnCloseButtonPressed()
    {
        // The analytics event goes out before the popup closes and the callback runs.
        SendCloseAnalytic(ButtonPressed.CLOSE);
        OnClosePressed();

        if (m_callback != null)
        {
            m_callback(0);
        }
    }

    public void OnSubscribeMonthPressed()
    {
        MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.AUDIO_SFX_CONFIRM);
        SendCloseAnalytic(ButtonPressed.MONTH);

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
        }
        else
        {
            ProductManager.Instance.BuyProduct(LooperProducts.GetSubscriptionMonthlyProductID(), OnPurchasedSubscription);
        }
    }

    /// <summary>
    /// Each value sets one of the three analytics flags in SendCloseAnalytic.
    /// </summary>
    enum ButtonPressed
    {
        WEEK,
        MONTH,
        CLOSE
    }

    /// <summary>
    /// Sent for every button, not just close. For example, MONTH gives week_pressed 0,
    /// month_pressed 1 and close_pressed 0.
    /// </summary>
    private void SendCloseAnalytic(ButtonPressed buttonPressed)
    {
        List<Dispatcher.Param> analyticsParams = new List<Dispatcher.Param>();
        analyticsParams.Add(new Dispatcher.Param("week_pressed", buttonPressed == ButtonPressed.WEEK ? 1 : 0));
        analyticsParams.Add(new Dispatcher.Param("month_pressed", buttonPressed == ButtonPressed.MONTH ? 1 : 0));
        analyticsParams.Add(new Dispatcher.Param("close_pressed", buttonPressed == ButtonPressed.CLOSE ? 1 : 0));

        Dispatcher.SendEvent("vip_in_game_popup", analyticsParams.ToArray());
    }

    public void OnSubsWeeklyPressed()
    {
        SendCloseAnalytic(ButtonPressed.WEEK);
        MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.AUDIO_SFX_CONFIRM);

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
        }
        else
        {
            // The weekly purchase takes its id from ProductManager.GetSubscriptionProductID, while
            // the monthly one uses LooperProducts.GetSubscriptionMonthlyProductID.
            ProductManager.Instance.BuyProduct(MonoSingleton<ProductManager>.Instance.GetSubscriptionProductID(), OnPurchasedSubscription);
        }
    }
    /// <summary>
    /// Only SUCCESS closes the popup and calls back. Any other result leaves the popup open.
    /// </summary>
    void OnPurchasedSubscription(Product product, Evrario.Market.ProductManager.PurchaseResult result)
    {
        if (result == Evrario.Market.ProductManager.PurchaseResult.SUCCESS)
        {
            OnClosePressed();

            if (m_callback != null)
            {
                m_callback(0);
            }
        }
    }

    /// <summary>
    /// Returns false without touching saved data when settings are missing or the base show
    /// requirement fails. It also does this while CHALLENGES_COMPLETED is below showOnceAfterXWins.
    /// The first qualifying call always shows the popup. After that, each call bumps the after-Y
    /// counter and can show the popup again.
    /// </summary>
    public static bool CheckLooperShowPopUp()
    {
        bool popUpShown = false;

        LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();
        if (settings != null && settings.looperSubscriptionSettings != null && CheckCanShowRequirement())
        {
            int showOnceAfterX = settings.looperSubscriptionSettings.showOnceAfterXWins;
            int showAfterY = settings.looperSubscriptionSettings.showAfterYWins;
            int loopYFor = settings.looperSubscriptionSettings.loopYFor;

            int numberOfPopUpsShownSoFar = SaveDataManager.GetInt("NUMBER_OF_POP_UPS_SHOWN", 0);
            int numberOfPopUpAfterYSoFar = SaveDataManager.GetInt("NUMBER_OF_POP_UPS_AFTER_Y", 0);

            int challengesCompleted = SaveDataManager.GetInt("CHALLENGES_COMPLETED", 0);
            if (challengesCompleted >= showOnceAfterX)
            {
                if (numberOfPopUpsShownSoFar == 0)
                {
                    ShowPopup(numberOfPopUpsShownSoFar);
                    popUpShown = true;
                }
                else
                {
                    numberOfPopUpAfterYSoFar++;
                    SaveDataManager.SetInt("NUMBER_OF_POP_UPS_AFTER_Y", numberOfPopUpAfterYSoFar);

                    // Example with showAfterY 3 and loopYFor 2: the counter reaches 3 with one
                    // popup shown, and 1 - 1 = 0 < 2, so it shows. At 6, 2 - 1 = 1 < 2, so it
                    // shows. At 9, 3 - 1 = 2 is not < 2, so it stops. That gives loopYFor repeats
                    // after the first popup.
                    if ((numberOfPopUpAfterYSoFar % showAfterY == 0) && (numberOfPopUpsShownSoFar - 1 < loopYFor))
                    {
                        ShowPopup(numberOfPopUpsShownSoFar);
                        popUpShown = true;
                    }
                }
            }
        }

        return popUpShown;
    }

    private static void ShowPopup(int timesShown)
    {
        // The shown count is saved before the popup opens, so the count already includes this
        // showing.
        SaveDataManager.SetInt("NUMBER_OF_POP_UPS_SHOWN", timesShown + 1);
        PopUpSubscription.ShowSubPopup();
        s_shownThisSession = false;
    }

    /// <summary>
    /// Left empty, so the base class OnDestroy does not run for this popup.
    /// </summary>
    protected override void OnDestroy()
    {
    }
}
