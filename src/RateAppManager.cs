using Core.Utils;

// Asks for a rating through the native dialog, once ever, and only on the screen set for it.
public class RateAppManager : MonoSingleton<RateAppManager>
{
    private const string RATE_DIALOG_SHOWN = "rate_dialog_shown";

    private ScreenID m_popupScreen;

    public void SetPopupScreen(ScreenID screen)
    {
        m_popupScreen = screen;
    }

    public void TryShowRateDialog(ScreenID currentScreen)
    {
        if (currentScreen == m_popupScreen && !SaveDataManager.GetBool(RATE_DIALOG_SHOWN))
        {
            SaveDataManager.SetBool(RATE_DIALOG_SHOWN, true);
            NativeRateDialog.Show();
        }
    }
}
