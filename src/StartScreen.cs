/*
 * Drives the home screen. Awake removes the VIP and remove-ads buttons, hides the all-levels
 * buttons, registers a product with CallAndroidHelper and subscribes to subscription and purchase
 * events, which OnDestroy removes. Start builds at most one cross promotion and resizes the two
 * ring particle systems to the canvas. Button callbacks play sounds, send requests through
 * CallAndroidHelper, change screens, open popups or start purchases whose results hide the
 * matching buttons.
 */
using Core.Analytics;
using Core.Ads;
using Core.Audio;
using Core.Utils;
using UnityEngine;
using UI;
using Evrario;
using Evrario.Market;
using EvrarioObjects;
using Tracking;
using EvrarioCrossPromo;
using CrossPromotion;
using System.Collections.Generic;

public class StartScreen : UI.Screen
{
    [SerializeField]
    private GameObject m_noAdsButton;

    [SerializeField]
    private GameObject m_allLevelsButton;

	[SerializeField]
	private GameObject m_allLevelsButtonVIP;

    [SerializeField]
    private GameObject m_title;

    [SerializeField]
    private GameObject m_titleSmall;

    [SerializeField]
    private GameObject m_crossPromoAmbientContainer;

    [SerializeField]
    private GameObject m_crossPromoAmbientModel;

    [SerializeField]
    private GameObject m_crossPromoFeatureContainer;

    [SerializeField]
    private GameObject m_crossPromoFeatureModel;

    [SerializeField]
    private ParticleSystem m_ringParticleSystem1 = null;

    [SerializeField]
    private ParticleSystem m_ringParticleSystem2 = null;

    public const string CROSS_PROMOLOCATION = "home_screen";
    public const string CROSS_PROMOLOCATION_FEATURE = "home_screen_feature";

    protected const string SFX_PRESSED_START = "AUDIO_SFX_PRESSED_START";

    protected override void Awake()
    {
        base.Awake();

        Debug.Log("=====");
        // Turning off Unity's default logger here silences later Debug.Log output from every
        // script, not just this screen.
        Debug.unityLogger.logEnabled = false;

		// Removes the VIP and remove-ads buttons found under ButtonGroup from this screen.
		GameObject vipButton = transform.Find ("ButtonGroup/ButtonVIP").gameObject;
		if (vipButton) {
			Destroy (vipButton);
		}


		GameObject removeAdsButton = transform.Find ("ButtonGroup/ButtonRemoveAds").gameObject;
		if (removeAdsButton) {
			Destroy (removeAdsButton);
		}

		// LoadCanVans runs only while the helper's _Canvans is unset.
		if (!CallAndroidHelper.Instance._Canvans) {
			CallAndroidHelper.Instance.LoadCanVans ();
		}

		// Both this static event and GetProductEve lead to SetButtons, and OnDestroy unsubscribes
		// both so that neither one calls into a destroyed screen.
		UIEvents.SubscriptionClosed += HandleSubscriptionClosed;

		// Both all-levels buttons start hidden, and AllLevelsFinished is the other place that
		// hides them.
		m_allLevelsButton.SetActive (false);
		m_allLevelsButtonVIP.SetActive (false);

		// Registers product "300" with the helper. Its action only sets RemoveAd, and
		// CallAndroidHelper decides when that action runs.
		CallAndroidHelper.Instance.AddProuct (new CallAndroidHelper.Product (){ ID = "300",action =()=> {
			CallAndroidHelper.Instance.RemoveAd = true;
		}});

		Destroy (transform.Find ("ButtonGroup/ButtonVIP").gameObject);

		// Subscribing before the CallAndroid request means a product event raised during that call
		// still reaches OnPurchase.
		CallAndroidHelper.GetProductEve+= OnPurchase;
		CallAndroidHelper.Instance.CallAndroid ("99");

	}

    protected override void OnDestroy()
    {
		base.OnDestroy();
		CallAndroidHelper.GetProductEve-= OnPurchase;
		UIEvents.SubscriptionClosed -= HandleSubscriptionClosed;
    }

	private void HandleSubscriptionClosed() {
		SetButtons ();
	}


    protected override void Start()
    {
        base.Start();

        GenerateCrossPromotion();

        SetRingParticleSystemRadius();
    }

    /// <summary>
    /// Walks up from this object, itself included, to the first CanvasScaler, and returns without
    /// changes if there is none. The first ring system's radius is scaled by the reference height
    /// over the canvas rect height and written to both systems; for example, reference 1920, rect
    /// 960 and radius 2 give 4. Each call scales from the current radius again.
    /// </summary>
    private void SetRingParticleSystemRadius()
    {
        Transform parentTransform = transform;
        Transform canvasTransform = null;
        UnityEngine.UI.CanvasScaler parentCanvasScaler = null;
        GameObject parentGameObject;
        do
        {
            parentGameObject = parentTransform.gameObject;
            parentCanvasScaler = parentGameObject.GetComponent<UnityEngine.UI.CanvasScaler>();
            if (parentCanvasScaler != null)
            {
                canvasTransform = parentTransform;
                break;
            }

            parentTransform = parentGameObject.transform.parent;

        } while (parentTransform != null);

        if (canvasTransform == null)
            return;

        float referenceResolutionHeight = parentCanvasScaler.referenceResolution.y;
        float currentRectHeight = ((RectTransform)canvasTransform).rect.height;
        float newRadius = m_ringParticleSystem1.shape.radius * (referenceResolutionHeight / currentRectHeight);
        // Shape modules are struct handles, so setting radius on this copy still updates the
        // particle system.
        ParticleSystem.ShapeModule shape1 = m_ringParticleSystem1.shape;
        shape1.radius = newRadius;

        ParticleSystem.ShapeModule shape2 = m_ringParticleSystem2.shape;
        shape2.radius = newRadius;
    }

    private void SetButtons()
    {
    }

    #region Event Callbacks

    /// <summary>
    /// Level select uses ReplaceScreen here, whereas OnCustomisePressed uses PushScreen.
    /// </summary>
    public void OnPlayPressed()
    {
		CallAndroidHelper.Instance.CallAndroid ("101");
        Core.Utils.MonoSingleton<AudioManager>.Instance.PlayOneShot(SFX_PRESSED_START, AudioManager.AUDIO_GROUPS.MENU_AUDIO, 1);
        LooperScreenManager.ReplaceScreen(LooperScreenManager.Screen.LEVEL_SELECT_SCREEN, false);
    }

    public void OnCustomisePressed()
    {
		CallAndroidHelper.Instance.CallAndroid ("101");
        Core.Analytics.Dispatcher.SendEvent("cosmetics_pressed");
        Core.Utils.MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_SELECT, AudioManager.AUDIO_GROUPS.MENU_AUDIO, 1);
        LooperScreenManager.PushScreen(LooperScreenManager.Screen.CUSTOMIZATION_SCREEN, false);
    }

    /// <summary>
    /// At most one promotion is created. The feature model is used when it is assigned and the
    /// FEATURE location allows it; otherwise the ambient model is used when it is assigned and the
    /// AMBIENT location allows it. Note that canShowAmbient holds the FEATURE check and
    /// canShowFeature holds the AMBIENT one.
    /// </summary>
    private void GenerateCrossPromotion()
    {
        //cross promotion
        bool canShowAmbient = Core.Utils.MonoSingleton<Evrario.CrossPromotionManager>.Instance.CanShowCrossPromotionAtLocation(CrossPromotionLocations.FEATURE);

        if (m_crossPromoFeatureModel != null && canShowAmbient)
        {
            // Both branches give CrossPromotionAmbient the same list, m_title with false and
            // m_titleSmall with true, and what those flags mean is decided inside
            // CrossPromotionAmbient.
            List<CrossPromotion.VisualDependency> defaultStateList = new List<CrossPromotion.VisualDependency>();
            defaultStateList.Add(new CrossPromotion.VisualDependency(false, m_title));
            defaultStateList.Add(new CrossPromotion.VisualDependency(true, m_titleSmall));

            GameObject model = Instantiate(m_crossPromoFeatureModel, m_crossPromoFeatureContainer.transform);
            model.GetComponent<CrossPromotionAmbient>().Init(CrossPromotionLocations.FEATURE, CROSS_PROMOLOCATION_FEATURE, defaultStateList);
        }
        else
        {
            bool canShowFeature = Core.Utils.MonoSingleton<Evrario.CrossPromotionManager>.Instance.CanShowCrossPromotionAtLocation(CrossPromotionLocations.AMBIENT);

            if (m_crossPromoAmbientModel != null)
            {
                if (canShowFeature)
                {
                    List<CrossPromotion.VisualDependency> defaultStateList = new List<CrossPromotion.VisualDependency>();
                    defaultStateList.Add(new CrossPromotion.VisualDependency(false, m_title));
                    defaultStateList.Add(new CrossPromotion.VisualDependency(true, m_titleSmall));

                    GameObject model = Instantiate(m_crossPromoAmbientModel, m_crossPromoAmbientContainer.transform);
                    model.GetComponent<CrossPromotionAmbient>().Init(CrossPromotionLocations.AMBIENT, CROSS_PROMOLOCATION, defaultStateList);
                }
            }
        }
    }

    public void OnSettingsPressed()
    {
		CallAndroidHelper.Instance.CallAndroid ("100");
        // OnSettingsClosed receives the popup result but ignores it and only calls SetButtons.
        PopupBase.ShowPopup<SettingsPopUp>("Prefabs/Popups/PopUpSettings", OnSettingsClosed);
    }

    public void OnSettingsClosed(int result)
    {
        SetButtons();
    }

    public void OnRateUsPressed()
    {
    }

    public void OnRateUsClosed(int result)
    {

    }

    public void OnRemoveAdsPressed()
    {
        Core.Utils.MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_SELECT, AudioManager.AUDIO_GROUPS.MENU_AUDIO, 1);
		CallAndroidHelper.Instance.CallAndroid ("50");
        Core.Utils.MonoSingleton<ProductManager>.Instance.BuyNoAds(NoAdsFinished);
    }

    /// <summary>
    /// Only SUCCESS has an effect. AdsManager is told first, and then the button hides only if
    /// ProductManager also reports the no-ads purchase.
    /// </summary>
    private void NoAdsFinished(Product product, ProductManager.PurchaseResult result)
    {
        //the user didnt cancel the iap window
        if (result == ProductManager.PurchaseResult.SUCCESS)
        {
            Core.Utils.MonoSingleton<AdsManager>.Instance.OnPurchasedNoAds();
            if (Core.Utils.MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds())
            {
                m_noAdsButton.SetActive(false);
            }
        }
    }

    public void OnAllLevelsPressed()
    {
        Core.Utils.MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_SELECT, AudioManager.AUDIO_GROUPS.MENU_AUDIO, 1);

        Core.Analytics.Dispatcher.SendEvent("all_levels_pressed");

        // Any reachability other than NotReachable counts as online; this reflects the available
        // network type, not a confirmed connection.
        bool isOnline = Application.internetReachability != NetworkReachability.NotReachable;
        if (!isOnline)
        {
            PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection", null);
        }
        else
        {
            // The purchase runs through LevelManager, which reports back to AllLevelsFinished.
            Core.Utils.MonoSingleton<LevelManager>.Instance.BuyAllLevels(AllLevelsFinished);
        }
    }

    public void AllLevelsFinished(Product product, ProductManager.PurchaseResult result)
    {
        // the user didnt cancel the iap window
        if (result == ProductManager.PurchaseResult.SUCCESS)
        {
            // The normal and VIP buttons hide together, and only after LevelManager confirms the
            // purchase.
            if (Core.Utils.MonoSingleton<LevelManager>.Instance.HasPurchasedAllLevels())
            {
                m_allLevelsButton.SetActive(false);
				m_allLevelsButtonVIP.SetActive(false);
            }
        }
    }


	/// <summary>
	/// The message text is ignored, and every product event just refreshes the buttons.
	/// </summary>
	void OnPurchase(string msg)
	{
		SetButtons ();
	}
	#endregion
}
