/*
 * Sets up this game's services on top of the shared Core.Bootstrap start-up sequence, where most
 * Init overrides only reach one manager singleton (server, settings, saves, subscriptions,
 * products, ads). AmmendInitList adds the level manager step to the base class's m_initList, just
 * ahead of the inventory item manager. After start-up the code keeps the equipped beat in line
 * with what the player owns. Start equips the default beat when no beat category exists yet, and
 * HandleProductsFetched switches back to it when store data shows the current beat is neither
 * owned nor covered by a subscription. When the subscription popup closes with a subscription
 * held, it sends notifications for the VIP beats.
 */
using UnityEngine;
using EvrarioObjects;
using Core.Utils;
using Evrario;
using Evrario.Market;
using LooperSystems;
using Core.Analytics;

public class LooperBootstrap : Core.Bootstrap
{
	/// <summary>
	/// PlayerPrefs flag that stays 0 until the storage permission prompt has been shown once. Start
	/// sets it to 1 before making the request, so the prompt is not repeated on later launches,
	/// even if the permission is still missing.
	/// </summary>
	private const string PERMISSIONS_ASKED = "permissions_asked";
	
	/// <summary>
	/// Inventory category under which the equipped beat is stored and looked up.
	/// </summary>
	private const string BEAT_CATEGORY = "beat";
	private const string DEFAULT_BEAT = "beat_default";
	/// <summary>
	/// Client IDs of the three VIP beats; HandleSubscriptionClosed sends one local notification for
	/// each.
	/// </summary>
	private const string VIP_BEAT_ITEM_1 = "vip_beat_1";
	private const string VIP_BEAT_ITEM_2 = "vip_beat_2";
	private const string VIP_BEAT_ITEM_3 = "vip_beat_3";

	// assets
	[SerializeField] private Camera m_camera;
	[SerializeField] private StartScreen m_startScreen;

	// methods

	/// <summary>
	/// Use this for initialization
    /// Inherited
	/// </summary>
	protected override void Init()
	{
		base.Init();
	}

	protected override void InitDebugger()
	{
		Core.Debugging.Debugger.Init(typeof(LooperSystems.Systems),null);
	}

	protected override void InitServer()
	{
		LooperServer.Instance.Touch();
	}


	protected override void InitGameSettings()
	{
		LooperGameSettingsManager.Instance.Touch();
	}
	
	protected override void InitSaveDataManager()
	{
		LooperSaveManager.Instance.Touch();
	}

	protected override void InitCrossPromotionInterstitialsAndBanners()
	{
		CrossPromotionInterstitialPopup.ConfigureCrossPromotionAds(CrossPromotionLocations.INTERSTITIAL, CrossPromotionLocations.BOOT_INTERS);
		CrossPromotionBanner.ConfigureCrossPromotionBannerAds(CrossPromotionLocations.BANNER);
	}

	private void InitLevelManager()
	{
		// Level one is marked unlocked before the levels are fetched. This private step runs only
		// because AmmendInitList places it in the init list.
		MonoSingleton<LevelManager>.Instance.SetLevelOneUnlocked();
	
		MonoSingleton<LevelManager>.Instance.FetchLevels();
	}
    
    protected override void InitAdsCanShowInterstitial()
    {
        // Registers GameSettingsUtils.CanShowInterstitialAtLocation as the check AdsManager uses
        // for each interstitial location.
        MonoSingleton<Core.Ads.AdsManager>.Instance.SetCanShowIntersitialAtLocationDelegate(MonoSingleton<GameSettingsUtils>.Instance.CanShowInterstitialAtLocation);
    }

	protected override void InitProductManager()
	{
		MonoSingleton<ProductManager>.Instance.RegisterProducts(new LooperProducts());
	}

	protected override void InitSubscriptionManager()
	{
		LooperSubscriptionManager.Instance.Touch();
	}    

	/// <summary>
	/// Overridden with an empty body and no base call, so the base version of this step does not
	/// run.
	/// </summary>
	protected override void CheckProjectEnableSlowDeviceCheck()
	{
	}

    protected override void AmmendInitList()
    {
        // Delegates compare equal when they wrap the same method on the same instance, so IndexOf
        // finds the entry built from this.InitInventoryItemManager. When that entry is absent,
        // IndexOf returns -1 and InitLevelManager is not added at all.
        int indexOfInitInventoryItemManager = this.m_initList.IndexOf(this.InitInventoryItemManager);
        if (indexOfInitInventoryItemManager >= 0)
        {
            // Inserting at that index pushes the inventory step back by one, so the level step
            // runs immediately before it. For example, with the inventory step at index 5, the
            // level step becomes 5 and the inventory step becomes 6.
            this.m_initList.Insert(indexOfInitInventoryItemManager, this.InitLevelManager);
        }
    }

	protected override void Awake()
	{
		base.Awake();
		// Handlers are added after base.Awake and removed again in OnDestroy, so the static events
		// do not keep references to a destroyed bootstrap.
		Core.Events.MarketEvents.ProductsFetched += HandleProductsFetched;
		
		UIEvents.SubscriptionClosed += HandleSubscriptionClosed;
	}	

	private void HandleSubscriptionClosed()
	{
		// Runs every time the subscription popup closes, whatever the user chose; the
		// notifications go out only if a subscription product is now held.
		bool subscribed = LooperProducts.HasSubscriptionProduct();
		
		// called from the subscription popup event if the user accepts, show a notification
		if (subscribed)
        {
		    // The same "inventory" argument is used for each of the three VIP beats.
		    Core.Utils.MonoSingleton<Core.Notifications.NotificationRefresher>.Instance.SendLocalNotification(VIP_BEAT_ITEM_1, "inventory");
    		Core.Utils.MonoSingleton<Core.Notifications.NotificationRefresher>.Instance.SendLocalNotification(VIP_BEAT_ITEM_2, "inventory");
    		Core.Utils.MonoSingleton<Core.Notifications.NotificationRefresher>.Instance.SendLocalNotification(VIP_BEAT_ITEM_3, "inventory");
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		Core.Events.MarketEvents.ProductsFetched -= HandleProductsFetched;
		
		UIEvents.SubscriptionClosed -= HandleSubscriptionClosed;
	}

	private void HandleProductsFetched()
	{
        // Looks up the currently equipped beat; a null result at any step of the lookup chain
        // leaves the equipment unchanged.
        InventoryItemAccessor inventoryItemAccessor = MonoSingleton<InventoryItemThemeManager>.Instance.GetCurrentlyEquippeditemFromCatagory(BEAT_CATEGORY);
        
        if (inventoryItemAccessor != null)
        {
            InventoryItem item = MonoSingleton<Evrario.Market.InventoryItemManager>.Instance.GetInventoryItemWithClientID(inventoryItemAccessor.clientID);
            if (item != null)
            {
                bool inventoryPlayerOwns = MonoSingleton<Evrario.Market.InventoryItemManager>.Instance.GetPlayerOwnsInventoryItem(item);
                // The beat is reset only when both checks are false. Owning the item or holding a
                // subscription, either one alone, keeps the current beat.
                bool subscriptionPlayerOwns = MonoSingleton<ProductManager>.Instance.HasPurchasedSubscription();
                
                // if we dont own the current beat, equip the default
                if (!subscriptionPlayerOwns && !inventoryPlayerOwns)
                {
                    BeatAccessor defaultBeat = MonoSingleton<InventoryItemThemeManager>.Instance.GetItemInformation(DEFAULT_BEAT) as BeatAccessor;
                    
                    if (defaultBeat != null)
                    {
                        InventoryItem defaultItem = MonoSingleton<Evrario.Market.InventoryItemManager>.Instance.GetInventoryItemWithClientID(defaultBeat.clientID);
                        if (defaultItem != null)
                        {
                            // Unlike the path in Start, no inventory transaction is recorded here;
                            // the default item is only re-equipped and the UI is told through
                            // SendItemEquipped.
                            MonoSingleton<InventoryItemThemeManager>.Instance.EquipItem(defaultItem, BEAT_CATEGORY);
                            UIEvents.SendItemEquipped(defaultBeat);
                        }
                    }
                }
            }
        }
	}
	
	/// <summary>
    /// Inherited
	/// </summary>
	protected override void Start()
	{
		base.Start();
		
		// Both conditions must hold. Once the flag is 1, the permission state is no longer checked
		// at start-up.
		if (PlayerPrefs.GetInt(PERMISSIONS_ASKED, 0) == 0 && !MonoSingleton<DeviceSettingsManager>.Instance.Settings.HasStoragePermission())
        {
            PlayerPrefs.SetInt(PERMISSIONS_ASKED, 1);
            MonoSingleton<DeviceSettingsManager>.Instance.Settings.RequestStoragePermision(Core.Localisation.TextManager.Get("Android.StoragePermissionTitle"), Core.Localisation.TextManager.Get("Android.StoragePermissionBody"), Core.Localisation.TextManager.Get("Android.Okay"));
        }
		
		// The splash screen is pushed before the rate-app and level settings are applied. The
		// subscription popup below is attempted only when no other popup is already active.
		LooperScreenManager.PushScreen(LooperScreenManager.Screen.SPLASH_SCREEN, false);
        MonoSingleton<RateAppManager>.Instance.SetPopupScreen(ScreenID.GAMEPLAY_SCREEN);
        MonoSingleton<LevelManager>.Instance.CalculateLevelIndexAllowedSlowDownOnResume();
        
		// try to show the subscription popup
		if(PopupBase.IsTherePopupActive() == false)
		{
			MonoSingleton<SubscriptionManager>.Instance.TryShowFullScreenPopUp();
		}

        // fire off the Game Analytics service
        GameAnalyticsSDK.GameAnalytics.Initialize();
        
        // equip the default beat if one was not set
        if (MonoSingleton<InventoryItemThemeManager>.Instance.DoesCatagoryExist(BEAT_CATEGORY) == false)
        {
            // With no beat category yet, the default beat is equipped, and DoInventoryTransaction
            // records one unit of it under its item code. Every null lookup along the way skips
            // the equip.
            BeatAccessor defaultBeat = MonoSingleton<InventoryItemThemeManager>.Instance.GetItemInformation(DEFAULT_BEAT) as BeatAccessor;
                    
            if (defaultBeat != null)
            {
                InventoryItem defaultItem = MonoSingleton<Evrario.Market.InventoryItemManager>.Instance.GetInventoryItemWithClientID(defaultBeat.clientID);
                if (defaultItem != null)
                {
                    MonoSingleton<InventoryItemThemeManager>.Instance.EquipItem(defaultItem, BEAT_CATEGORY);
                    MonoSingleton<MutationHistoryManager>.Instance.DoInventoryTransaction(defaultItem.code, 1);
                    
                    UIEvents.SendItemEquipped(defaultBeat);
                }
            }
        }
	}

}
