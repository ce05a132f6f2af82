/*
 * Fills in the helping-hand hooks of the shared video-reward widget base. Server game settings
 * give its lose threshold and its on/off switch. A finished rewarded ad raises this level's
 * helping-hand count in VideoRewards and hides the widget. The offer is allowed only while the
 * level has more than two beats beyond the hands already granted. A saved countdown paces the
 * tutorial hint, and granting the reward sets that countdown to -1, which TutorialCheck never
 * changes, so the hint stops for good.
 */
using UnityEngine;
using Core.Ads;
using Core.Audio;
using Core.Analytics;
using Core.Utils;
using UI;
using Core;

public class HelpingHandWidget : VideoRewardWidgetBase
{
    protected override int GetLoseThreshold()
    {
        LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();
        return settings.gameVideoRewards.helpingHand.loseThreshold;
    }

    protected override bool IsActive()
    {
        LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();
        return settings.gameVideoRewards.helpingHand.active;
    }

    protected override bool IsActivated()
    {
        // Always false, so the widget never counts as already activated. Helping hands are counted
        // per level in VideoRewards rather than switched on once.
        return false;
    }

    protected override bool CanShowAd()
    {
        return AdsManager.Instance.CanShowUserRequestedAd("helping_hand_video_reward");
    }

    protected override bool CanBeShown()
    {
        int currentLevel = LevelManager.Instance.GetCurrentLevel();
        int numberOfBeats = LevelManager.Instance.GetLevel(currentLevel).beats.Length;
        // Example: with 5 beats and 2 hands granted, 5 - 2 = 3 > 2, so the offer can show. After a
        // third hand, 5 - 3 = 2 is not > 2, so it can't.
        return numberOfBeats - VideoRewards.GetHelpingHandCount(currentLevel) > 2;
    }

    /// <summary>
    /// Returns true only when the saved count was 0, and then rearms it to reappearEveryX - 1. With
    /// reappearEveryX 3 it stores 2, so the next two calls return false and the third returns true.
    /// A stored -1 matches neither branch and returns false every time.
    /// </summary>
    protected override bool TutorialCheck()
    {
        int helpingHandTutorialCount = SaveDataManager.GetInt("helpinghand_tutorial_count", 0);

        //set eye to appear
        if (helpingHandTutorialCount == 0)
        {
            LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();
            SaveDataManager.SetInt("helpinghand_tutorial_count", settings.gameVideoRewards.helpingHand.reappearEveryX - 1);
        }
        //decrement count till eye appears
        else if (helpingHandTutorialCount > 0)
        {
            SaveDataManager.SetInt("helpinghand_tutorial_count", helpingHandTutorialCount - 1);
        }

        return helpingHandTutorialCount == 0;
    }

    protected override void ActivateRewards()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            PopupBase.ShowPopup <PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
        }
        else
        {
            // The reward is granted only when the ad reports Finished. Any other result records
            // nothing and leaves the widget shown.
            AdsManager.Instance.ShowUserRequestedAd(delegate (AdsManager.VideoResult result)
            {
                if (result == AdsManager.VideoResult.Finished)
                {
                    VideoRewards.ActivateHelpingHand(LevelManager.Instance.GetCurrentLevel());
                    GameEvents.SendHelpingHandActivatedEvent();

                    SaveDataManager.SetInt("helpinghand_tutorial_count", -1);

                    m_rewardActivated = true;

                    gameObject.SetActive(false);
                }
            }, "helping_hand_video_reward");
        }
    }

    protected override string GetOfferedAnalytic()
    {
        return "helping_hand_offered";
    }

    protected override string GetAcceptedAnalytic()
    {
        return "helping_hand_accepted";
    }
}
