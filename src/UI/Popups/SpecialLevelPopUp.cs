/*
 * Popup offering to unlock a special level, or all levels through a store purchase. An unlock is
 * reported by passing 0 to the popup's callback. That happens from the unlock button, from a
 * finished ad, or when a subscription popup closes while subscriptions are enabled and held. Init
 * fills in the world number and logs that the popup was shown, and Start reads the unlock-all
 * product to display its localized price.
 */
using Core.Audio;
using Core.Analytics;
using Core.Ads;
using Core.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using Evrario.Market;
using EvrarioObjects;

namespace UI.Popups
{
public class SpecialLevelPopUp : PopupBase
{
    public const string PREFAB_NAME = "Prefabs/Popups/PopUpSpecialLevel";
    public const string REWARD_AD_LOCATION = "Special level unlock";
	private const string SFX_POPUP_APPEARS = "AUDIO_SFX_POPUP_APPEARS";
	
    [SerializeField] private Text m_unlockAllPrice;
    [SerializeField] private Text m_worldIndexText;
    
    private Product m_productUnlockAllLevels;
    
	protected override void Awake()
    {
        base.Awake();

        // Unsubscribed in OnDestroy so the static event does not keep calling a destroyed popup.
        UIEvents.SubscriptionClosed += UIEvents_SubscriptionClosed;

        // remove the VIP parent if it exists
        Transform vipParent = transform.Find("Layout/VIPParent (1)");
        if (vipParent)
        {
            Destroy(vipParent.gameObject);
        }
    }
	
	private void UIEvents_SubscriptionClosed()
	{
		bool isSubscriptionEnabled = Core.Utils.MonoSingleton<SubscriptionManager>.Instance.GetSubscriptionEnabled();
		bool subscribed = LooperProducts.HasSubscriptionProduct();
		
		// Both checks must pass; if the subscription popup closes without them, this popup stays
		// open.
		if (isSubscriptionEnabled && subscribed)
		{
			UnlockSpecialLevel();
            Close();
		}
	}

    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        UIEvents.SubscriptionClosed -= UIEvents_SubscriptionClosed;
    }

    public void Init(int worldIndex, int levelIndex)
    {
        m_worldIndexText.text = worldIndex.ToString();
        
		List<Core.Analytics.Dispatcher.Param> param = new List<Core.Analytics.Dispatcher.Param>();
		// level_number is sent one-based, so levelIndex 9 is logged as 10, while level_id is
		// looked up from the zero-based index.
		param.Add(new Core.Analytics.Dispatcher.Param("level_number", levelIndex + 1));
		param.Add(new Core.Analytics.Dispatcher.Param("level_id", MonoSingleton<LevelManager>.Instance.GetLevelIDFromIndex(levelIndex)));
		Core.Analytics.Dispatcher.SendEvent("special_level_popup_shown", param.ToArray());
    }
        
    protected override void Start()
    {
        base.Start();
        
        AudioManager.Instance.PlayOneShot(SFX_POPUP_APPEARS, 2, 1f);
        
        // fetch the products - there should always be at least the full game unlocked
        string clientId = LooperProducts.GetUnlockAllLevelsClientID();
        // The price text is read from the product found by the unlock-all client ID, so that
        // product must be present in ProductManager.
        m_productUnlockAllLevels = ProductManager.Instance.GetProductWithClientID(clientId);
        
        m_unlockAllPrice.text = m_productUnlockAllLevels.localizedPrice;
    }
    
    /// <summary>
    /// OnUnlockLevelPressed
    /// </summary>
    public void OnUnlockLevelPressed()
    {
				// The reply message is ignored; whenever the callback runs, the level is unlocked
				// and the popup closed.
				MonoSingleton<CallAndroidHelper>.Instance.CallAndroid("200",(string msg)=>
        {
            UnlockSpecialLevel();
            Close();
        });
    }
	
    void OnAdFinished(AdsManager.VideoResult result)
    {
        // The popup closes whatever the result, but the level is unlocked only for a Finished
        // video.
        if (result == AdsManager.VideoResult.Finished)
        {
            UnlockSpecialLevel();
        }
        
        Close();
    }
    
    private void UnlockSpecialLevel()
    {
        // Reports the unlock by passing 0 to the stored callback; this class passes no other
        // value.
        m_callback(0);           
    }
    
    /// <summary>
    /// OnUnlockAllLevelsPressed
    /// </summary>
    public void OnUnlockAllLevelsPressed()
    {
        // check the device is connected to a network
	    bool hasConnection = Application.internetReachability != NetworkReachability.NotReachable;
        if (hasConnection == false)
        {
            // Offline, this popup closes before the no-connection popup opens, and no purchase is
            // started.
            Close();
            PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection", null);
            return;
        }
        
        MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_SELECT, 2, 1f);
        
				// Every purchase result is routed to ProductPurchased with pack fixed at 0, and
				// the product argument is dropped.
				MonoSingleton<ProductManager>.Instance.BuyProduct(m_productUnlockAllLevels, (product, result) => { ProductPurchased(result, 0); }) ;
    }
		
		private void ProductPurchased(ProductManager.PurchaseResult result, int pack)
		{
				// UnlockAllLevels is called only for SUCCESS with pack 0. The select sound and
				// Close follow for every result, so a failed purchase also closes the popup.
				if (result == ProductManager.PurchaseResult.SUCCESS && pack == 0)
				{
						UnlockAllLevels();
				}
				
				MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_SELECT, 2, 1f);
				Close();
		}
    
    private void UnlockAllLevels()
    {
    }
    
    /// <summary>
    /// OnClosedPressed
    /// </summary>
    public void OnClosedPressed()
    {
        // The cell-closed event fires before the popup closes.
        GameEvents.SendSpecialLevelCellClosed();
        
        MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_BACK, 2, 1f);
        
        Close();
    }
}
}
