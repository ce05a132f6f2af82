/*
 * Settings popup with audio and haptic toggles, a restore-purchases action and an optional
 * cross-promotion tile. Start sets each toggle's animator to the state read from AudioManager or
 * HapticFeedbackManager. The press handlers then flip that state and play the matching transition
 * animation. Restoring purchases checks network reachability first; after a successful restore the
 * popup hides the button and passes a no-ads purchase on to the ads manager.
 */
using UnityEngine;
using Core.Utils;
using UnityEngine.UI;
using Core.Analytics;
using Core.Audio;
using Evrario;
using Evrario.Market;
using EvrarioObjects;
using UI.Popups;
using Core.Localisation;

public class SettingsPopUp : PopupBase
{
	public const string PREFAB_NAME = "Prefabs/Popups/PopUpSettings";
	private const string SFX_POPUP_APPEARS = "AUDIO_SFX_POPUP_APPEARS";
	
	[SerializeField] private Animator m_audioAnimator = null;
	[SerializeField] private Animator m_hapticAnimator = null;
    
    [SerializeField] private GameObject m_crossPromoAmbientContainer;
    [SerializeField] private GameObject m_crossPromoAmbientModel;

    [SerializeField] private GameObject m_restorePurchasesButton;
    [SerializeField] private Text m_restoreText;

    public const string CROSS_PROMOLOCATION = "settings";

    //Init	
    public void InitRestorePurchasesButton()
    {
        // The restore button starts hidden; PurchasesRestored also hides it after a successful
        // restore.
        m_restorePurchasesButton.SetActive(false);
    }

	void Start()
	{
        GenerateCrossPromotion();

        InitRestorePurchasesButton();

	    if (MonoSingleton<AudioManager>.Instance.AudioEnabled == true)
	    {
            m_audioAnimator.Play("AudioOn");
	    }
	    else
	    {
	        m_audioAnimator.Play("AudioOff");
	    }

	    if (MonoSingleton<HapticFeedbackManager>.Instance.DeviceSupportsHaptic() == true)
	    {
	        SetHapticButtonState();
	    }
	    else
        {
            // Devices without haptic support get no haptic toggle at all, so SetHapticButtonState
            // is only called where the device supports haptics.
            m_hapticAnimator.gameObject.SetActive(false);
	    }      
		
		AudioManager.Instance.PlayOneShot(SFX_POPUP_APPEARS, 2, 1f);
		// The prefab must contain a child at this exact path, because Transform.Find returns null
		// when none exists.
		transform.Find("GameObject/ButtonSocialGroup").gameObject.SetActive(false);
	}

    void SetHapticButtonState()
    {
        bool isHapticEnabled = MonoSingleton<HapticFeedbackManager>.Instance.HapticEnabled;    

        if (isHapticEnabled == true)
        {
            m_hapticAnimator.Play("HapticOn");
        }
        else
        {
            m_hapticAnimator.Play("HapticOff");
        }
    }
	
	//on press
	public void OnQuitPressed()
	{	
		Core.Utils.MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_BACK, 2, 1f);
		// The callback, when one was given, receives 0 before the popup closes.
		if(this.m_callback != null) this.m_callback(0);
		Close();
	}
	
	//rate & email
	public void OnEmailPressed(){}
	
	public void OnTwitterPressed(){}
	
	public void OnFacebookPressed(){}

    /// <summary>
    /// OnRestorePurchases
    /// </summary>
    public void OnRestorePurchases()
    {
        Core.Utils.MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_SELECT, 2, 1f);
        
        // check the device is connected to a network
	    bool hasConnection = Application.internetReachability != NetworkReachability.NotReachable;
        // With no network, the no-connection popup is shown instead and no restore request is
        // made; this popup stays open.
        if (hasConnection == false)
        {
            PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection", null);
            return;
        }

		// PurchasesRestored is the result callback; it does not read its product argument.
		MonoSingleton<ProductManager>.Instance.RestorePurchases(PurchasesRestored);
    }
    
    private void PurchasesRestored(Product product, ProductManager.PurchaseResult result)
    {
        // if purchase was successful
        if (result == ProductManager.PurchaseResult.SUCCESS)
        {
            // remove the restore purchases option
            m_restorePurchasesButton.SetActive(false);
						
            //Apply No Ads
            if( MonoSingleton<ProductManager>.Instance.HasPurchasedNoAds() )
            {
                // AdsManager is notified only when the restored purchases include no-ads. Any
                // result other than SUCCESS leaves both the button and the ads unchanged.
                MonoSingleton<Core.Ads.AdsManager>.Instance.OnPurchasedNoAds();     
            }
       }
    }

    private void CreateEmail()
    {
    }

	private string MyEscapeURL (string url)
	{
	  return WWW.EscapeURL(url).Replace("+","%20");
	}

	//audio toggle
	public void OnSoundPress()
	{
	    // init and intended state of audio
		if (MonoSingleton<AudioManager>.Instance.AudioEnabled == true)
		{
            // The current state decides the direction. Enabled audio is switched off and animated
            // on-to-off; otherwise it is switched on and animated off-to-on. In both cases the
            // toggle sound is played before the setting changes.
            MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_TOGGLE_OFF, 2, 1f);
            MonoSingleton<AudioManager>.Instance.SetAudioEnable(false);
            m_audioAnimator.Play("AudioOnToOff");
		}
		else
		{
            MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_TOGGLE_ON, 2, 1f);
            MonoSingleton<AudioManager>.Instance.SetAudioEnable(true);
            m_audioAnimator.Play("AudioOffToOn");
		}
	}
	
	public void OnHapticPressed()
	{
	    // The flag is flipped first and then read back, so the branch below follows the new state.
	    // Only switching haptics on triggers a selection haptic.
	    MonoSingleton<HapticFeedbackManager>.Instance.SetHapticEnable(!MonoSingleton<HapticFeedbackManager>.Instance.HapticEnabled);

        if (MonoSingleton<HapticFeedbackManager>.Instance.HapticEnabled)
        {
            HapticFeedbackManager.SELECTION_HAPTIC.Trigger(false);
            MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_TOGGLE_ON, 2, 1f);
            m_hapticAnimator.Play("HapticOffToOn");
        }
        else
        {
            MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_TOGGLE_OFF, 2, 1f);
            m_hapticAnimator.Play("HapticOnToOff");
        }
	}

    private void GenerateCrossPromotion()
    {   
        // A tile is created only when the model prefab is assigned and the manager allows the
        // settings location. The model must carry a CrossPromotionAmbient component, which is
        // initialised with the settings location and the name "settings".
        bool hasCrossPromotion = MonoSingleton<CrossPromotionManager>.Instance.CanShowCrossPromotionAtLocation(CrossPromotionLocations.SETTINGS);
        
        // deactivate the placeholder
        if (m_crossPromoAmbientModel != null)
        {
            if (hasCrossPromotion)
            {
                GameObject crossPromoChild = Instantiate(m_crossPromoAmbientModel, m_crossPromoAmbientContainer.transform);
                
                CrossPromotionAmbient crossPromotionAmbient = crossPromoChild.GetComponent<CrossPromotionAmbient>();
                crossPromotionAmbient.Init(CrossPromotionLocations.SETTINGS, CROSS_PROMOLOCATION, null);
            }
        }
    }
}
