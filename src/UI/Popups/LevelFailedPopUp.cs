/*
 * Popup shown after a failed level, offering retry, return home, or a skip earned by watching a
 * rewarded video. Init must receive the GameplayScreen before any button is used, since every path
 * reports through it; Init also builds the cross-promotion tile. Start then decides whether the
 * skip button is visible. Retry and home both mute game audio and show an interstitial; only in
 * its completion callback do they unmute, lower the dynamic difficulty and continue. A skip marks
 * the level skipped and replaces the game screen with one configured for the next level.
 */
using UnityEngine;
using Core.Analytics;
using Core.Ads;
using System;
using System.Collections.Generic;
using ObjectID;
using Core.Utils;
using Core.Audio;
using UnityEngine.UI;

namespace UI.Popups
{
    public class LevelFailedPopUp : PopupBase
    {
        public const string PREFAB_NAME = "Prefabs/Popups/LevelFailed";
        public const string CROSS_PROMOLOCATION = "LevelFailed";

        [SerializeField] private GameObject m_crossPromoAmbientContainer;
        [SerializeField] private GameObject m_crossPromoAmbientModel;
        [SerializeField] private GameObject m_skipbutton;
        
        private const string SFX_SELECT = "MENU_SELECT";
        private const string SFX_RETRY = "MENU_START";
        private const string SFX_HOME = "MENU_BACK";

        private const float DELAY_FOR_SFX = 0.5f;

        /// <summary>
        /// Set by Init; the retry, home and skip paths all call into it.
        /// </summary>
        private GameplayScreen m_gameplayScreen;

        public void Init(GameplayScreen gameplayScreen)
        {
            m_gameplayScreen = gameplayScreen;

            // cross promotion
            GenerateCrossPromotion();
        }

        void Start()
        {
            InitSkipButton();
        }

        /// <summary>
        /// OnRetryPressed
        /// </summary>
        public void OnRetryPressed()
        {
            Core.Utils.MonoSingleton<AudioManager>.Instance.PlayOneShot(SFX_SELECT, 2, 1f);

            // mute the audio now to attempt to stop the game audio from ticking on as we transition frame
            m_gameplayScreen.SilenceGameAudio(true);

            // show the game interstitial if there is one ...
            GameSettingsUtils.ShowGameInterstitial("you_failed_restart", delegate()
            {
                // Runs once the interstitial step completes, and undoes the mute applied before
                // the interstitial was requested.
                m_gameplayScreen.SilenceGameAudio(false);

                Retry();
            });
        }

        private void Retry()
        {
            m_gameplayScreen.SendGameOverEvent("failed", "game_over", "retry");
            LooperSaveManager.DecreaseDynamicDifficulty(); // setting as we are playing this game again
            m_gameplayScreen.Restart();
            Close();
        }

        /// <summary>
        /// OnHomePressed
        /// </summary>
        public void OnHomePressed()
        {
            Core.Utils.MonoSingleton<AudioManager>.Instance.PlayOneShot(SFX_SELECT, 2, 1f);

            // mute the audio now to attempt to stop the game audio from ticking on as we transition frame
            m_gameplayScreen.SilenceGameAudio(true);

            // show the game interstitial if there is one ...
            GameSettingsUtils.ShowGameInterstitial("you_failed_home", delegate()
            {
                m_gameplayScreen.SilenceGameAudio(false);

                Home();
            });
        }

        private void Home()
        {
            // Same order as Retry, with "home" as the last event value and GameplayScreen.Home in
            // place of Restart.
            m_gameplayScreen.SendGameOverEvent("failed", "game_over", "home");
            LooperSaveManager.DecreaseDynamicDifficulty(); // setting as we are playing this game again
            m_gameplayScreen.Home();
            Close();
        }

        private void GenerateCrossPromotion()
        {
            // The AMBIENT location is used both for the permission check and for initialising the
            // tile, with "LevelFailed" as its name. Nothing is created when the model prefab is
            // unassigned.
            bool hasCrossPromotion = MonoSingleton<Evrario.CrossPromotionManager>.Instance.CanShowCrossPromotionAtLocation(CrossPromotionLocations.AMBIENT);
            
            // deactivate the placeholder
            if (m_crossPromoAmbientModel != null)
            {
                if (hasCrossPromotion)
                {
                    GameObject crossPromoChild = Instantiate(m_crossPromoAmbientModel, m_crossPromoAmbientContainer.transform);
                    
                    CrossPromotionAmbient crossPromotionAmbient = crossPromoChild.GetComponent<CrossPromotionAmbient>();
                    crossPromotionAmbient.Init(CrossPromotionLocations.AMBIENT, CROSS_PROMOLOCATION, null);
                }
            }
        }      
        
        private void InitSkipButton()
        {
            // The button is shown only when every check passes: the level is not yet completed,
            // the server reports no network loss, skip rewards are active, the failure count for
            // this level has reached the threshold, and a skip video is ready. For example, with a
            // threshold of 3, a level failed twice keeps the button hidden and a third failure
            // shows it.
            bool canShowButton = false;
            
            int i_currentLevelIndex = MonoSingleton<LevelManager>.Instance.GetCurrentLevel();
            string currentID = i_currentLevelIndex.ToString();
            if (!MonoSingleton<LevelManager>.Instance.HasCompletedLevel(i_currentLevelIndex))
            {
                if (!MonoSingleton<Evrario.Server>.Instance.NetworkLoss)
                {
                    LooperServerObject.LooperGameSettings gameSettings = LooperGameSettingsManager.Instance.GetGameSettings();
                    // The failure count is stored per level under the level index as text and
                    // defaults to 0 when never recorded. A threshold of 0 therefore offers the
                    // skip on the first failure.
                    int timesFailedLevel = SaveDataManager.GetInt("times_level_failed", currentID, 0);
                    int failLevelThreshold = gameSettings.gameVideoRewards.skip.loseThreshold;
                    bool bSkipActive = gameSettings.gameVideoRewards.skip.active;
                    bool isAdReady = MonoSingleton<AdsManager>.Instance.CanShowUserRequestedAd("skip_video_reward");

                    if (bSkipActive && timesFailedLevel >= failLevelThreshold)
                    {
                        if (isAdReady)
                        {
                            
                            canShowButton = true;
                            // The offered event is sent only when the button is actually made
                            // visible.
                            SendSkipAnalyticEvent("skip_level_offered");
                        }
                    }
                }
            }
            
            m_skipbutton.SetActive(canShowButton);
        }
        
        public void PressedSkipButton()
        {
            MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_START, 2, 1f);            
            // Offline, no ad is requested. This popup is hidden while the no-connection popup is
            // up, and that popup's callback shows it again.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                this.gameObject.SetActive(false);
            
                PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection", i =>
                {
                    this.gameObject.SetActive(true);
                });

                return;
            }
            
            // Any result other than Finished leaves the popup open, the level unskipped and no
            // accepted event sent.
            System.Action<AdsManager.VideoResult> action = result =>
            {                
                if(result != AdsManager.VideoResult.Finished)
                {
                    return;
                }
                
                SkipLevel();
                Close();
                SendSkipAnalyticEvent("skip_level_accepted");
            };
            
            MonoSingleton<AdsManager>.Instance.ShowUserRequestedAd(action, "skip_video_reward");
        }
        
        private void SendSkipAnalyticEvent(string eventName)
        {
            int i_currentLevelIndex = MonoSingleton<LevelManager>.Instance.GetCurrentLevel();
            // level_number is the raw index from GetCurrentLevel, while level_id is the objectID
            // of that level's data.
            string currentID = MonoSingleton<LevelManager>.Instance.GetLevel(i_currentLevelIndex).objectID;

            List<Core.Analytics.Dispatcher.Param> param = new List<Core.Analytics.Dispatcher.Param>();
            param.Add(new Core.Analytics.Dispatcher.Param("level_number", i_currentLevelIndex));
            param.Add(new Core.Analytics.Dispatcher.Param("level_id", currentID));
            Core.Analytics.Dispatcher.SendEvent(eventName, param.ToArray());
        }

        public void SkipLevel()
        {
            // set the level to be done
            int i_currentLevelIndex = MonoSingleton<LevelManager>.Instance.GetCurrentLevel();
            // The current level is marked skipped first, then the failure event is sent with
            // "skip" through the existing screen, and only then is the index advanced. For
            // example, skipping index 4 configures a fresh game screen for index 5, with level 5's
            // data and special flag.
            MonoSingleton<LevelManager>.Instance.SkipLevel(i_currentLevelIndex);
            
            // send analytics on our level and the skip
            m_gameplayScreen.SendGameOverEvent("failed", "game_over", "skip");
            
            // go to the next level
            ++i_currentLevelIndex;
            // ReplaceScreen's return value is cast to GameplayScreen, while m_gameplayScreen still
            // refers to the screen that was replaced.
            GameplayScreen gameplayScreen = ((GameplayScreen)LooperScreenManager.ReplaceScreen(LooperScreenManager.Screen.GAME_SCREEN));
            LooperServerObject.Level level = MonoSingleton<LevelManager>.Instance.GetLevel(i_currentLevelIndex);
            bool isLevelSpecial = MonoSingleton<LevelManager>.Instance.IsLevelSpecial(i_currentLevelIndex);
            gameplayScreen.Configure(i_currentLevelIndex, level, isLevelSpecial);
        }
    }
}
