/*
 * Fills in the show-solution hooks of the shared video-reward widget base, with a VIP path. When
 * subscriptions are enabled and a subscription product exists, the reward is granted without an
 * ad, and the widget stays visible with its video icon hidden. Otherwise a finished rewarded ad
 * grants it. Either way, Reward records the solution for the current level in VideoRewards, sends
 * the activation event, stops the tutorial countdown and hides the widget. The accepted analytic
 * also reports whether a subscription has been purchased.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Ads;
using Core.Audio;
using Core.Analytics;
using Core.Utils;
using UI;
using Evrario.Market;

public class SolutionWidget : VideoRewardWidgetBase
{
    [SerializeField] GameObject m_videoIcon;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();

        bool subscriptionIsEnabled = SubscriptionManager.Instance.GetSubscriptionEnabled();
        bool hasSubscriptionProduct = LooperProducts.HasSubscriptionProduct();

        if (subscriptionIsEnabled == true)
        {
            // For VIP users the widget is forced visible until the solution is active for this
            // level. The video icon is hidden because ActivateRewards will not play an ad for
            // them.
            if (hasSubscriptionProduct && !IsActivated())
            {
                gameObject.SetActive(true);
                m_videoIcon.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Runs the base hide, then shows the widget again for VIP users whose solution is not yet
    /// active. For them, hiding has no lasting effect.
    /// </summary>
    protected override void Hide()
    {
        base.Hide();
        bool subscriptionIsEnabled = SubscriptionManager.Instance.GetSubscriptionEnabled();
        bool hasSubscriptionProduct = LooperProducts.HasSubscriptionProduct();

        if (subscriptionIsEnabled == true)
        {
            if (hasSubscriptionProduct && !IsActivated())
            {
                gameObject.SetActive(true);
            }
        }
    }

    protected override int GetLoseThreshold()
    {
        LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();
        return settings.gameVideoRewards.solution.loseThreshold;
    }

    protected override bool IsActive()
    {
        LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();
        return settings.gameVideoRewards.solution.active;
    }

    protected override bool IsActivated()
    {
        // Per-level and held only in VideoRewards' static memory.
        return VideoRewards.IsSolutionActive(LevelManager.Instance.GetCurrentLevel());
    }

    protected override bool CanShowAd()
    {
        return AdsManager.Instance.CanShowUserRequestedAd("solution_reward");
    }

    /// <summary>
    /// Same countdown as the other reward widgets: true only when the count is 0, then it rearms to
    /// reappearEveryX - 1. A stored -1 stays false.
    /// </summary>
    protected override bool TutorialCheck()
    {
        int solutionTutorialCount = SaveDataManager.GetInt("solution_tutorial_count", 0);

        //set eye to appear
        if (solutionTutorialCount == 0)
        {
            LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();
            SaveDataManager.SetInt("solution_tutorial_count", settings.gameVideoRewards.solution.reappearEveryX - 1);
        }
        //decrement count till eye appears
        else if (solutionTutorialCount > 0)
        {
            SaveDataManager.SetInt("solution_tutorial_count", solutionTutorialCount - 1);
        }

        return solutionTutorialCount == 0;
    }

    protected override void ActivateRewards()
    {
        bool subscriptionIsEnabled = SubscriptionManager.Instance.GetSubscriptionEnabled();
        bool hasSubscriptionProduct = LooperProducts.HasSubscriptionProduct();

        // VIP users skip both the connection check and the ad.
        if (subscriptionIsEnabled == true && hasSubscriptionProduct == true)
        {
            Reward();
        }
        else
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
            }
            else
            {
                AdsManager.Instance.ShowUserRequestedAd(delegate (AdsManager.VideoResult result)
                {
                    if (result == AdsManager.VideoResult.Finished)
                    {
                        Reward();
                    }
                }, "solution_reward");
            }
        }
    }

    /// <summary>
    /// Shared by the VIP path and the ad path. Storing -1 means TutorialCheck never returns true
    /// again.
    /// </summary>
    private void Reward()
    {
        GameEvents.SendSolutionActivatedEvent();
        VideoRewards.ActivateSolution(LevelManager.Instance.GetCurrentLevel());
        SaveDataManager.SetInt("solution_tutorial_count", -1);
        m_rewardActivated = true;

        gameObject.SetActive(false);
    }

    protected override string GetOfferedAnalytic()
    {
        return "see_solution_offered";
    }

    protected override string GetAcceptedAnalytic()
    {
        return "see_solution_accepted";
    }

    /// <summary>
    /// Replaces the base event with level number, level id and a vip flag of 1 or 0. The flag comes
    /// from HasPurchasedSubscription, not from the checks used to grant the reward for free.
    /// </summary>
    protected override void SendAcceptedAnalyticEvent(int levelNumber, string levelId)
    {
        var analyticsParams = new List<Dispatcher.Param>();
        analyticsParams.Add(new Dispatcher.Param("level_number", levelNumber));
        analyticsParams.Add(new Dispatcher.Param("level_id", levelId));
        bool hasSub = ProductManager.Instance.HasPurchasedSubscription();
        analyticsParams.Add(new Dispatcher.Param("vip", hasSub ? 1 : 0));

        Dispatcher.SendEvent(GetAcceptedAnalytic(), analyticsParams.ToArray());
    }
}
