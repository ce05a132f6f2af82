/*
 * Fills in the slow-down hooks of the shared video-reward widget base. Server settings give its
 * lose threshold and on/off switch, and VideoRewards reports whether slow-down is already on for
 * the current level. A finished rewarded ad switches slow-down on for that level, sends the
 * activation event and hides the widget. A saved countdown paces the tutorial hint and is set to
 * -1 once the reward is granted, which ends the hint.
 */
using UnityEngine;
using Core.Ads;
using Core.Audio;
using Core.Analytics;
using Core.Utils;
using UI;
using Core;

public class SlowDownWidget : VideoRewardWidgetBase
{
    protected override int GetLoseThreshold()
    {
        LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();
        return settings.gameVideoRewards.slowDown.loseThreshold;
    }

    protected override bool IsActive()
    {
        LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();
        return settings.gameVideoRewards.slowDown.active;
    }

    protected override bool IsActivated()
    {
        // True once slow-down has been granted for the current level. VideoRewards keeps this only
        // in static memory.
        return VideoRewards.IsSlowDownActive(LevelManager.Instance.GetCurrentLevel());
    }

    protected override bool CanShowAd()
    {
        // The same placement name is passed to ShowUserRequestedAd below, and the two strings have
        // to match.
        return AdsManager.Instance.CanShowUserRequestedAd("slowd_down_video_reward");
    }

    /// <summary>
    /// Returns true only when the stored count is 0, and then stores reappearEveryX - 1. With
    /// reappearEveryX 1 it stores 0, so every call returns true. A stored -1 is never changed here
    /// and always gives false.
    /// </summary>
    protected override bool TutorialCheck()
    {
        int slowDownTutorialCount = SaveDataManager.GetInt("slowdown_tutorial_count", 0);

        //set eye to appear
        if (slowDownTutorialCount == 0)
        {
            LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();
            SaveDataManager.SetInt("slowdown_tutorial_count", settings.gameVideoRewards.slowDown.reappearEveryX - 1);
        }
        //decrement count till eye appears
        else if (slowDownTutorialCount > 0)
        {
            SaveDataManager.SetInt("slowdown_tutorial_count", slowDownTutorialCount - 1);
        }

        return slowDownTutorialCount == 0;
    }

    protected override void ActivateRewards()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
        }
        else
        {
            // Only a Finished result grants the reward. Other results leave the widget as it was.
            AdsManager.Instance.ShowUserRequestedAd(delegate(AdsManager.VideoResult result)
            {
                if (result == AdsManager.VideoResult.Finished)
                {
                    VideoRewards.ActivateSlowDown(LevelManager.Instance.GetCurrentLevel());
                    GameEvents.SendSlowDownActivatedEvent();

                    SaveDataManager.SetInt("slowdown_tutorial_count", -1);

                    m_rewardActivated = true;

                    gameObject.SetActive(false);
                }
            }, "slowd_down_video_reward");
        }
    }

    protected override string GetOfferedAnalytic()
    {
        return "slow_down_offered";
    }

    protected override string GetAcceptedAnalytic()
    {
        return "slow_down_accepted";
    }
}
