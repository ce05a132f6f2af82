/*
 * Chooses on the level-complete screen between the VIP subscription button and the customise
 * button. Each start increments a saved show counter. When subscriptions are enabled, the player
 * has none, and the counter is a multiple of showVIPButtonOnLevelCompleteEveryX, the VIP button
 * appears only if enough days have passed since install, and the counter resets to 0. If the
 * player subscribes while the screen is open, closing the subscription UI swaps back to customise.
 */
using UnityEngine;
using Core;
using Core.Utils;
using Core.UI;
using LooperServerObject;
using Evrario.Market;

//Doesn't derive UIScreen due to loading issues with that class at the time
public class LevelCompleteScreen : MonoBehaviour
{
	private const string ANIM_GAMEPLAYVIP = "GamePlayVIP";
	private const string ANIM_GAMEPLAYDEFAULT = "GamePlayDefault";

	[SerializeField] private GameObject m_customiseButton;
	[SerializeField] private GameObject m_VIPButton;

	private void Awake()
	{
		UIEvents.SubscriptionClosed += HandleSubscriptionClosed;
	}

	private void OnDestroy()
	{
		UIEvents.SubscriptionClosed -= HandleSubscriptionClosed;
	}

	private void HandleSubscriptionClosed()
	{
		bool hasSub = LooperProducts.HasSubscriptionProduct();

		if(hasSub)
		{
			m_VIPButton.SetActive(false);
			m_customiseButton.SetActive(true);
		}
	}

	private void Start()
	{
		int numTimes = SaveDataManager.GetInt("VIP_LEVEL_COMPLETE_BUTTON_SHOW_COUNT", 0);
		numTimes++;
		SaveDataManager.SetInt("VIP_LEVEL_COMPLETE_BUTTON_SHOW_COUNT", numTimes);

		LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();

		bool subscribe = MonoSingleton<SubscriptionManager>.Instance.GetSubscriptionEnabled();
		bool hasSub = LooperProducts.HasSubscriptionProduct();

		// Missing settings, disabled subscriptions or an existing subscription all lead to the
		// customise button; otherwise, off the counter multiple, both buttons keep their scene
		// state.
		if(settings != null && settings.subscriptionSettings != null && settings.looperSubscriptionSettings != null && subscribe != false && hasSub == false)
		{
			if(numTimes % settings.looperSubscriptionSettings.showVIPButtonOnLevelCompleteEveryX == 0)
			{
				int userIsActiveNumDays = MonoSingleton<UseStatsManager>.Instance.NumberOfDaysSinceInstallIgnoringTime();
				bool showVIPButton = userIsActiveNumDays >= settings.subscriptionSettings.showSubscriptionButtonAfterXDays;
				if(showVIPButton)
				{
					SaveDataManager.SetInt("VIP_LEVEL_COMPLETE_BUTTON_SHOW_COUNT", 0);
					m_VIPButton.SetActive(true);
					m_customiseButton.SetActive(false);
				}
			}
		}
		else
		{
			m_VIPButton.SetActive(false);
			m_customiseButton.SetActive(true);
		}
	}
}
