using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fills the subscription popup's texts with the VIP beat count and the number of special levels
/// from the game settings. At the end of Start the popup hides itself.
/// </summary>
public class LooperFullScreenSubscription : PopUpSubscriptionFullScreen
{
    [Header("Child Properties")]
    [SerializeField]
    private Text m_VIPBeatText;
    [SerializeField]
    private Text m_specialLevels;

    protected override void Start()
    {
        // The base Start runs before the texts are filled, and the object is only deactivated
        // after both are set.
        base.Start();
        m_VIPBeatText.text = string.Format(Core.Localisation.TextManager.Get("SubscriptionPopup.VIPBeats"), LooperPopUpSubscription.NUMBER_OF_BEATS_IN_VIP);
        var gameSettings = LooperGameSettingsManager.Instance.GetGameSettings();
        m_specialLevels.text = string.Format(Core.Localisation.TextManager.Get("SubscriptionPopup.VIPAllLevels"), gameSettings.looperSubscriptionSettings.numberOfSpecialLevels);
        gameObject.SetActive(false);
    }
}
