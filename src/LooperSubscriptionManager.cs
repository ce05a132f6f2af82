using Core.Utils;

// Makes the two subscription popups on its first frame (after the boot Starts); their Start fills and hides them.
// A show asked before a popup has started waits for it.
public class LooperSubscriptionManager : MonoSingleton<LooperSubscriptionManager>
{
    public const string POPUP_PATH = "Prefabs/Popups/PopUpSubscription";
    public const string FULL_SCREEN_PATH = "Prefabs/Popups/PopUpSubscriptionFullScreen";

    private PopUpSubscription m_popup;
    private PopUpSubscription m_fullScreen;
    private bool m_created;
    private bool m_showPopup;
    private bool m_showFullScreen;

    private void Update()
    {
        if (!m_created)
        {
            m_created = true;
            m_popup = PopupBase.ShowPopup<LooperPopUpSubscription>(POPUP_PATH);
            m_fullScreen = PopupBase.ShowPopup<LooperFullScreenSubscription>(FULL_SCREEN_PATH);
        }
        m_showPopup = m_showPopup && !Show(m_popup);
        m_showFullScreen = m_showFullScreen && !Show(m_fullScreen);
    }

    private static bool Show(PopUpSubscription popup)
    {
        if (popup == null || !popup.HasStarted)
        {
            return false;
        }
        popup.gameObject.SetActive(true);
        popup.transform.SetAsLastSibling();
        return true;
    }

    public void ShowSubPopup()
    {
        m_showPopup = !Show(m_popup);
    }

    public void ShowFullScreenPopUp()
    {
        m_showFullScreen = !Show(m_fullScreen);
    }
}
