using Core.Utils;

// Knows the screen in front and turns milestones into prompts (the rate dialog).
public class MenuObserver : MonoSingleton<MenuObserver>
{
    public enum Triggers
    {
        COMPLETED_CHALLENGE
    }

    private ScreenID m_currentScreen;

    public void SetCurrentScreen(ScreenID screen)
    {
        m_currentScreen = screen;
    }

    public void FireTrigger(Triggers trigger, int count)
    {
        if (trigger == Triggers.COMPLETED_CHALLENGE
            && count == LooperGameSettingsManager.Instance.GetGameSettings().rateAppAfterXChallenges)
        {
            MonoSingleton<RateAppManager>.Instance.TryShowRateDialog(m_currentScreen);
        }
    }
}
