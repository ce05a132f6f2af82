/*
 * Drives the start screen, settings, subscription popups, ads and back-key navigation, checking
 * saved settings, mixer volume and the analytics, ad and purchase lines that Output captures from
 * the console. CloseBootPopups clears what each boot shows, ToStartScreen restarts with the
 * tutorial marked done, and WinTutorial clicks through level 0 with the timing that wins it.
 * PauseHomeOutput captures what leaving a level from pause prints. Save keys and settings that
 * decide whether the VIP popup or VIP button is shown are set before the win or the manager that
 * reads them.
 */
using System;
using System.IO;
using System.Linq;
using Core.Ads;
using Core.Audio;
using Core.Utils;
using Evrario.Market;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ShopAndSettingsTests : World
    {
        /// <summary>
        /// Whole days since the Unix epoch by local date; install_day is set to Today minus a count
        /// to act as an install that many days ago.
        /// </summary>
        static int Today => (int)(DateTime.Now.Date - DateTime.UnixEpoch).TotalDays;

        /// <summary>
        /// The live settings object, whose subscription fields the tests change in place.
        /// </summary>
        static LooperServerObject.LooperGameSettings Settings => LooperGameSettingsManager.Instance.GetGameSettings();

        /// <summary>
        /// Checks the state name on animator layer 0, which shows whether a toggle is on, off or
        /// moving between them.
        /// </summary>
        static bool Anim(Component popup, string button, string state) =>
            popup.transform.Find(button).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);

        /// <summary>
        /// activeSelf checks only the object's own flag, not its parents.
        /// </summary>
        static bool Shown(string path) => CurrentScreen().transform.Find(path).gameObject.activeSelf;

        // The info screen and the boot's full-screen VIP popup.
        void CloseBootPopups()
        {
            ButtonFunc info = Find<ButtonFunc>();
            // The info screen exists only until it has been read, so it is skipped when absent.
            if (info)
            {
                Press(info.OnClick);
            }
            Press(Find<LooperFullScreenSubscription>().OnClosePressed);
        }

        StartScreen ToStartScreen()
        {
            SaveDataManager.SetBool("tutorial_completed", true);
            Restart();
            CloseBootPopups();
            return Assert.IsType<StartScreen>(CurrentScreen());
        }

        void WinTutorial()
        {
            // Same click timing as TutorialStepsAdvanceAndPlaceBeats; the final 5 s reach the win
            // screen and whatever opens after it.
            FTUE ftue = Find<FTUE>();
            Press(ftue.OnClick);
            Wait(1f);
            Press(ftue.OnClick);
            Press(ftue.OnClick);
            Wait(1f);
            Press(ftue.OnClick);
            Wait(5f);
        }

        static float MasterVolume()
        {
            // The mixer value is in decibels: -80 while muted and 0 at full volume, according to
            // the asserts below.
            AudioManager.Instance.GetAudioMixer().GetFloat("MasterVolume", out float volume);
            return volume;
        }

        void Back()
        {
            // After Escape, half a second lets the screen transition finish.
            Input.SimulateKeyDown(KeyCode.Escape);
            Wait(0.5f);
        }

        [Fact]
        public void SettingsFromTheStartScreenToggleAndSaveAudioAndHaptics()
        {
            StartScreen start = ToStartScreen();
            Press(start.OnSettingsPressed);
            SettingsPopUp settings = Find<SettingsPopUp>();
            Assert.True(Anim(settings, "ButtonSound", "AudioOn") && Anim(settings, "ButtonHaptic", "HapticOn"));

            Press(settings.OnSoundPress);
            Press(settings.OnHapticPressed);
            Assert.True(Anim(settings, "ButtonSound", "AudioOnToOff") && Anim(settings, "ButtonHaptic", "HapticOnToOff"));
            // Muting audio puts the master volume at -80.
            Assert.Equal(-80f, MasterVolume());
            // The toggle's sound goes out through the mixer that is now muted.
            Assert.NotNull(Assert.Single(AudioManager.Instance.GetComponents<AudioSource>()).outputAudioMixerGroup);
            Press(settings.OnQuitPressed);
            Assert.False(PopupBase.IsTherePopupActive());

            // After the restart both settings read back as off, and the popup opens in its off
            // states.
            Restart();
            CloseBootPopups();
            Assert.False(AudioManager.Instance.AudioEnabled || HapticFeedbackManager.Instance.HapticEnabled);
            int result = -1;
            // The callback receives the popup's result, which is 0 after quitting.
            settings = PopupBase.ShowPopup<SettingsPopUp>(SettingsPopUp.PREFAB_NAME, r => result = r);
            Wait(0.1f);
            Assert.True(Anim(settings, "ButtonSound", "AudioOff") && Anim(settings, "ButtonHaptic", "HapticOff"));
            Press(settings.OnSoundPress);
            Assert.True(Anim(settings, "ButtonSound", "AudioOffToOn") && AudioManager.Instance.AudioEnabled);
            Press(settings.OnQuitPressed);
            Assert.Equal(0, result);
            Assert.Null(Find<SettingsPopUp>());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheSavedAudioSettingSetsTheLevelMusic(bool audioOn)
        {
            SaveDataManager.SetBool("audio_enabled", audioOn);
            Restart();
            CloseBootPopups();
            // The first tutorial click starts the level music, whose volume follows the saved
            // flag.
            Press(Find<FTUE>().OnClick);

            AudioSource[] music = Find<Level>().GetComponents<AudioSource>();
            Assert.NotEmpty(music);
            Assert.Equal(audioOn, music.Any(s => s.volume > 0f));
        }

        [Fact]
        public void FirstStartAsksStoragePermissionOnceAndShowsTheVIPPopupEachStart()
        {
            // The first boot asked for and got storage permission.
            Assert.True(DeviceSettingsManager.Instance.Settings.HasStoragePermission());
            Assert.NotNull(Find<LooperFullScreenSubscription>());

            Restart();
            // The device was not asked again; the unread info screen and the VIP popup are back.
            Assert.False(DeviceSettingsManager.Instance.Settings.HasStoragePermission());
            // The info screen was never pressed, so it is still unread.
            Assert.NotNull(Find<ButtonFunc>());
            Assert.NotNull(Find<LooperFullScreenSubscription>());
        }

        [Fact]
        public void AfterTheSecondWinTheVIPPopupRefusesPurchasesAndCloses()
        {
            // One earlier win plus the tutorial win makes two, a count at which the VIP popup
            // shows, and a show count of 2 brings the VIP button.
            SaveDataManager.SetInt("CHALLENGES_COMPLETED", 1);
            SaveDataManager.SetInt("VIP_LEVEL_COMPLETE_BUTTON_SHOW_COUNT", 2);
            CloseBootPopups();
            WinTutorial();

            LooperPopUpSubscription popup = Find<LooperPopUpSubscription>();
            Assert.NotNull(popup);
            Assert.True(Shown("LevelComplete/ButtonVIP"));
            Assert.False(Shown("LevelComplete/ButtonCustomise"));

            // Both purchases are refused, and the popup stays open.
            string output = Output(() => { Press(popup.OnSubsWeeklyPressed); Press(popup.OnSubscribeMonthPressed); });
            Assert.Contains("purchase looper_vip_weekly refused", output);
            Assert.Contains("purchase looper_vip_monthly refused", output);
            Assert.True(popup.gameObject.activeSelf);

            // Without network, a purchase press opens a no-connection popup that is acknowledged.
            Application.internetReachability = NetworkReachability.NotReachable;
            Press(popup.OnSubscribeMonthPressed);
            Press(Find<PopupNoConnection>().OnOKPressed);
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

            bool closed = false;
            UIEvents.SubscriptionClosed += () => closed = true;
            output = Output(() => Press(popup.OnCloseButtonPressed));
            Assert.True(closed);
            Assert.False(popup.gameObject.activeSelf);
            // Closing prints exactly this one analytics line.
            Assert.Equal("Analytics: vip_in_game_popup week_pressed=0 month_pressed=0 close_pressed=1", output.Trim());
        }

        [Fact]
        public void TheWinPopupShowsOnceAfterXWinsThenEveryYWinsForLoopYTimes()
        {
            string shown = "";
            for (int wins = 1; wins <= 9; wins++)
            {
                SaveDataManager.SetInt("CHALLENGES_COMPLETED", wins);
                // One character per win count: V where the popup would show, a dot where not.
                shown += LooperPopUpSubscription.CheckLooperShowPopUp() ? "V" : ".";
            }
            // The popup shows at 2, 4 and 6 wins only.
            Assert.Equal(".V.V.V...", shown);
        }

        [Theory]
        [InlineData(1, 2, false, true, false)]
        [InlineData(2, 2, false, true, true)]
        [InlineData(5, 0, true, true, false)]
        [InlineData(5, 0, false, false, false)]
        public void TheFullScreenVIPPopupNeedsTheDaysNoSubscriptionAndSubscriptionsOn(int days, int afterDays, bool subscribed, bool enabled, bool shown)
        {
            CloseBootPopups();
            // Shown only when the days since install reach the threshold, there is no subscription
            // and subscriptions are enabled: 1 day against 2 gives no, 2 against 2 gives yes.
            SaveDataManager.SetInt("install_day", Today - days);
            Settings.subscriptionSettings.showSubscriptionButtonAfterXDays = afterDays;
            Settings.subscriptionSettings.enabled = enabled;
            if (subscribed)
            {
                ProductManager.Instance.SetPurchasedForTest(LooperProducts.SUBSCRIPTION_MONTHLY);
            }

            // A new session's manager.
            SubscriptionManager manager = new GameObject("session").AddComponent<SubscriptionManager>();
            Assert.Equal(shown, manager.TryShowFullScreenPopUp());
            Wait(0.1f);
            Assert.Equal(shown, Find<LooperFullScreenSubscription>() != null);
            // A second call on the same manager returns false, so it shows at most once per
            // manager.
            Assert.False(manager.TryShowFullScreenPopUp());
        }

        [Theory]
        [InlineData(1, 0, 0, false)]
        [InlineData(2, 1, 2, false)]
        [InlineData(2, 2, 2, true)]
        public void LevelCompleteShowsTheVIPButtonEveryXWinsAfterTheDays(int countBefore, int days, int afterDays, bool vip)
        {
            CloseBootPopups();
            SaveDataManager.SetInt("VIP_LEVEL_COMPLETE_BUTTON_SHOW_COUNT", countBefore);
            SaveDataManager.SetInt("install_day", Today - days);
            Settings.subscriptionSettings.showSubscriptionButtonAfterXDays = afterDays;
            WinTutorial();

            Assert.Equal(vip, Shown("LevelComplete/ButtonVIP"));
            Assert.Equal(!vip, Shown("LevelComplete/ButtonCustomise"));
            // When the button is not shown the counter goes up by one; when it is, the counter
            // resets to 0, as in the row with count 2 and 2 days against 2.
            Assert.Equal(vip ? 0 : countBefore + 1, SaveDataManager.GetInt("VIP_LEVEL_COMPLETE_BUTTON_SHOW_COUNT"));
        }

        // Level 0 from level select, paused and left: the pause-home interstitial.
        string PauseHomeOutput()
        {
            // The first level select cell opens level 0.
            Press(UnityEngine.Object.FindObjectsOfType<LevelSelectNormalCell>()[0].OnPressed);
            Wait(0.5f);
            GameplayScreen game = Assert.IsType<GameplayScreen>(CurrentScreen());
            Press(game.OnPausePressed);
            string output = Output(() => Press(game.Pause_OnHomePressed));
            Wait(0.5f);
            Assert.IsType<LevelSelectScreenLooper>(CurrentScreen());
            return output;
        }

        [Fact]
        public void RemoveAdsIsRefusedUntilOwnedThenInterstitialsStop()
        {
            StartScreen start = ToStartScreen();
            // The no-ads purchase is refused from both the start screen and level select.
            Assert.Contains("purchase looper_no_ads refused", Output(() => Press(start.OnRemoveAdsPressed)));
            Press(start.OnPlayPressed);
            Wait(0.5f);
            LevelSelectScreenLooper select = Assert.IsType<LevelSelectScreenLooper>(CurrentScreen());
            GameObject noAds = select.transform.Find("ButtonGroup/NoAdsParent/ButtonRemoveAds").gameObject;
            bool wasShown = noAds.activeSelf;

            Assert.Contains("purchase looper_no_ads refused", Output(() => Press(select.OnRemoveAdsPressed)));
            // The button is checked to be still there and unchanged after the refusal.
            Assert.True(noAds && noAds.activeSelf == wasShown);
            Assert.False(ProductManager.Instance.HasPurchasedNoAds());
            Assert.Contains("Ad: interstitial pause_home", PauseHomeOutput());

            // Once no-ads is owned, leaving from pause shows no interstitial.
            ProductManager.Instance.SetPurchasedForTest(LooperProducts.NO_ADS);
            Assert.DoesNotContain("Ad: interstitial", PauseHomeOutput());
        }

        [Fact]
        public void BackKeyPopsCustomiseAndLeavesLevelSelectWithOneLinePerAnalyticsEvent()
        {
            StartScreen start = ToStartScreen();
            string output = Output(() => Press(start.OnCustomisePressed));
            // Pressing customise prints exactly one analytics line.
            Assert.Equal("Analytics: cosmetics_pressed", output.Trim());
            Assert.IsType<MonoCategoryCustomiseScreen>(CurrentScreen());
            Back();
            Assert.IsType<StartScreen>(CurrentScreen());

            Press(start.OnPlayPressed);
            Wait(0.5f);
            Assert.IsType<LevelSelectScreenLooper>(CurrentScreen());
            Back();
            Assert.IsType<StartScreen>(CurrentScreen());
        }

        [Fact]
        public void InterstitialsBetweenLevelsSilenceTheMusicAndRestoreIt()
        {
            CloseBootPopups();
            WinTutorial();
            GameplayScreen game = Assert.IsType<GameplayScreen>(CurrentScreen());
            AudioSource[] music = Find<Level>().GetComponents<AudioSource>();
            bool playingDuringAd = true;
            float volumeDuringAd = 0f;
            // The delegate runs at the moment the ad asks about its location, records the music
            // and mixer state then, and defers to the normal rule for the answer.
            AdsManager.Instance.SetCanShowIntersitialAtLocationDelegate(location =>
            {
                playingDuringAd = music.Any(s => s.enabled);
                volumeDuringAd = MasterVolume();
                return GameSettingsUtils.Instance.CanShowInterstitialAtLocation(location);
            });

            string output = Output(() => Press(() => game.Win_OnNextLevelPressed()));
            Wait(0.5f);
            Assert.Contains("Ad: interstitial you_win_next_level", output);
            // During the ad the music sources are disabled and the mixer is at -80; afterwards
            // they are enabled again at 0 and level 1 is current.
            Assert.False(playingDuringAd);
            Assert.Equal(-80f, volumeDuringAd);
            Assert.True(music.All(s => s.enabled));
            Assert.Equal(0f, MasterVolume());
            Assert.Equal(1, LevelManager.Instance.GetCurrentLevel());
        }
    }
}
