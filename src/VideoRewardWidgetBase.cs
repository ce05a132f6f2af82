/*
 * Base for widgets that offer a reward for watching a video. On Start it shows itself only when
 * the subclass reports the reward active and not yet activated, the saved failure count meets the
 * threshold, and an ad can be shown. When shown, it sends the offered analytic and sets the
 * tutorial hint; otherwise it hides. Pressing it sends the accepted analytic and lets the subclass
 * activate the rewards.
 */
using UnityEngine;
using Core.Analytics;
using Core.Utils;

// A reward offered for watching a video once the current level was lost often enough.
public abstract class VideoRewardWidgetBase : MonoBehaviour
{
    [SerializeField] protected GameObject m_tutorialHint;

    protected bool m_rewardActivated;

    protected abstract int GetLoseThreshold();
    protected abstract bool IsActive();
    protected abstract bool IsActivated();
    protected abstract bool CanShowAd();
    protected abstract bool TutorialCheck();
    protected abstract void ActivateRewards();
    protected abstract string GetOfferedAnalytic();
    protected abstract string GetAcceptedAnalytic();

    protected virtual bool CanBeShown()
    {
        return true;
    }

    protected virtual void Hide()
    {
        gameObject.SetActive(false);
    }

    protected virtual void Awake()
    {
    }

    protected virtual void Start()
    {
        int level = LevelManager.Instance.GetCurrentLevel();
        // Failures are read with the level number as a second key and default to 0; with a
        // threshold of 3, three failures show the widget and two do not.
        int timesLost = SaveDataManager.GetInt("times_level_failed", level.ToString(), 0);

        // Conditions are checked left to right and stop at the first failure, so CanShowAd and
        // CanBeShown are not called once an earlier one fails.
        if (IsActive() && !IsActivated() && timesLost >= GetLoseThreshold() && CanShowAd() && CanBeShown())
        {
            gameObject.SetActive(true);
            SendAnalyticEvent(GetOfferedAnalytic(), level, LevelManager.Instance.GetLevelIDFromIndex(level));

            bool showHint = TutorialCheck();
            if (m_tutorialHint != null)
            {
                m_tutorialHint.SetActive(showHint);
            }
        }
        else
        {
            Hide();
        }
    }

    public void OnPressed()
    {
        int level = LevelManager.Instance.GetCurrentLevel();
        SendAcceptedAnalyticEvent(level, LevelManager.Instance.GetLevelIDFromIndex(level));
        ActivateRewards();
    }

    protected virtual void SendAcceptedAnalyticEvent(int levelNumber, string levelId)
    {
        SendAnalyticEvent(GetAcceptedAnalytic(), levelNumber, levelId);
    }

    private static void SendAnalyticEvent(string name, int levelNumber, string levelId)
    {
        Dispatcher.SendEvent(name, new Dispatcher.Param("level_number", levelNumber), new Dispatcher.Param("level_id", levelId));
    }
}
