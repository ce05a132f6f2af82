/*
 * Runs one play of a level from setup to its end. Configure prepares the spawn slots and UI. Each
 * added ball fills the next slot, and the last ball starts a three-second countdown. A ball
 * collision ends the level as a loss, and reaching zero ends it as a win. Static game events
 * subscribed in Awake feed these handlers, while m_complete and m_gameOver decide which handlers
 * can still act. After a win, XP is given and progress is saved one frame later, and Update then
 * fills an auto-press mask. Every exit route sends a game-over analytics event and shows an
 * interstitial with game audio muted before it restarts the level, moves on or leaves the screen.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UI;
using Evrario.Data;
using Core.Data.SecureObjects;
using System.Collections.Generic;
using Core.Analytics;
using Core.Utils;
using Evrario;
using EvrarioObjects;
using Core.XP;
using UI.Popups;
using Core.Data;
using Evrario.Items;
using Core.Localisation;
using Core.Audio;
using Core.Events;
using Utils;
using Evrario.Market;

/// <summary>
/// Extends XPBarScreen, so m_XPBarGO and HideXPBar come from the base class; every exit from a won
/// level goes through m_XPBarGO.InterruptBar before it acts.
/// </summary>
public class GameplayScreen : XPBarScreen
{

    [SerializeField]
    GameObject m_prefabLevel;
    [SerializeField]
    BallWidget[] m_ballSpawns;
    [SerializeField]
    Text m_levelNumberUI;
    [SerializeField]
    Text m_countDownUI;
    [SerializeField]
    GameObject m_pauseUI;
    [SerializeField]
    GameObject m_pauseButton;
    [SerializeField]
    GameObject m_gameOverUI;
    [SerializeField]
    GameObject m_levelCompleteUI;
    [SerializeField]
    GameObject m_ballPillUI;
    [SerializeField]
    GameObject m_nextLevelUI;
    [SerializeField]
    DoubleXPButton m_doubleXPButton;
    [SerializeField]
    TimeScaleIndependentAnimation m_audioToggleAnimator;
    [SerializeField]
    TimeScaleIndependentAnimation m_hapticToggleAnimator;
    [SerializeField]
    Text xpGainedText;
    [SerializeField]
    UI.Screen m_rewardScreen;
    [SerializeField]
    LoadingSpinnerWidget m_loadingSpinnerModel;
    [SerializeField]
    Transform m_loadingSpinnerContainer;
    [SerializeField]
    Image m_fillMaskNextLevelImage;
    [SerializeField]
    Image m_fillMaskHomeImage;
    [SerializeField]
    Transform m_helperButtonsContainerA;
    [SerializeField]
    Transform m_helperButtonsContainerB;
    [SerializeField]
    Transform m_helperButtonsPack;

    [SerializeField]
    Transform m_crossPromoAmbientContainerGameOverWin;

    [SerializeField]
    GameObject m_crossPromoAmbientModel;
    /// <summary>
    /// Created once in Awake under m_loadingSpinnerContainer and marked as request-sent;
    /// HandleLevelLoading clears it when a LevelLoading event reports false.
    /// </summary>
    LoadingSpinnerWidget m_loadingSpinner;

    const string SFX_NEXT = "MENU_START";
    const string SFX_RETRY = "MENU_SELECT";
    const string SFX_HOME = "MENU_BACK";
    const string SFX_CONTINUE = "MENU_SELECT";
    const string SFX_SELECT = "MENU_SELECT";

    public const string CROSS_PROMOLOCATION_GAMEOVER_WIN = "game_over_win";


    /// <summary>
    /// Instance of m_prefabLevel created in Awake without a parent; NextAction, NextLevel or
    /// OnDestroy destroys it.
    /// </summary>
    Level m_level;
    LooperServerObject.Level m_levelServer;
    /// <summary>
    /// Zero-based level index; the UI shows it plus one, and m_levelNumber + 1 is the index tested
    /// by IsNextLevelSpecial.
    /// </summary>
    int m_levelNumber;
    int m_ballsSpawned;
    /// <summary>
    /// m_gameOver and m_complete are the two end states. A collision sets the first, the countdown
    /// reaching zero sets the second, and Configure clears both.
    /// </summary>
    bool m_gameOver = false;
    bool m_complete = false;
    bool m_isCurrentLevelSpecial;

    /// <summary>
    /// Set only in Awake and not in Configure, so the analytics "time" value counts from the
    /// screen's Awake to the moment the level ended.
    /// </summary>
    long m_gamePlayStartTime;
    long m_gamePlayFinishTime;

    /// <summary>
    /// Seconds left in the post-spawn countdown; Configure resets it to 3.
    /// </summary>
    int m_countDown = 3;

    /// <summary>
    /// Progress of the auto-press fill, where 1 means full. OnDisable resets it so the fill starts
    /// again when the screen comes back.
    /// </summary>
    float m_fillTimer = 0f;
    /// <summary>
    /// Set when the XP bar finishes without a reward, when the reward screen closes, or when no XP
    /// was given. NextLevelAction and Win_OnHomePressed clear it, which stops the Update fill from
    /// firing again.
    /// </summary>
    bool m_readyToFillNextLevel = false;

    /// <summary>
    /// Non-null while a special-level reward is waiting for its delay. While it is set, the win
    /// buttons and the customise button return early.
    /// </summary>
    Coroutine m_specialLevelCoroutine;

    /// <summary>
    /// Used only as the "reboot_helper" analytics value.
    /// </summary>
    bool m_bootSpeedHelperUsed;

    /// <summary>
    /// Start of the current unpaused stretch. Each pause or level end adds the time since this mark
    /// to m_pausedPlayingDuration; for example, 10 s of play, a pause, then 4 s more before a
    /// collision gives 14000 ms.
    /// </summary>
    long m_startLevelPlayingTime;
    long m_pausedPlayingDuration;

    protected override void Awake()
    {
        base.Awake();
        // Milliseconds since the epoch, the same unit as every other timestamp here.
        m_gamePlayStartTime = Date.GetEpochTimeMills();
        // OnDestroy removes the same handlers again; these are static events and would keep
        // calling a destroyed screen without that.
        GameEvents.BallsCollided += HandleBallsCollided;
        GameEvents.LastBallAdded += HandleLastBallAdded;
        GameEvents.BallAdded += HandleBallAdded;
        GameEvents.HelpingHandActivated += HandleHelpingHandActivated;
        GameEvents.LevelsUpdated += HandleLevelsUpdated;
        GameEvents.LevelLoading += HandleLevelLoading;

        UIEvents.XPRewardClosed += HandleXPRewardClosed;
        XPSystemEvents.XPBarFinishedFilling += HandleXPBarFinishedFilling;

        // The level lives outside the screen's hierarchy, which is why OnEnable and OnDisable
        // switch its track, balls and spawn container by hand.
        GameObject level = Instantiate(m_prefabLevel);
        m_level = level.GetComponent<Level>();

        if (m_loadingSpinner == null)
        {
            m_loadingSpinner = Instantiate(m_loadingSpinnerModel, m_loadingSpinnerContainer);
        }

        m_loadingSpinner.RequestSent();

        LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();
        // When the settings ask for it, the helper buttons pack moves under container B;
        // worldPositionStays false keeps its local layout in the new parent.
        if (settings.gameVideoRewards.appearOnTop)
        {
            m_helperButtonsPack.SetParent(m_helperButtonsContainerB, false);
        }

        int levelNum = MonoSingleton<LevelManager>.Instance.GetCurrentLevel();
        // Both a level index allowed to slow down on resume and a positive speed modifier are
        // needed before the helper is reported as used.
        if (MonoSingleton<LevelManager>.Instance.IsLevelIndexAllowedSlowDownOnResume(levelNum) && settings.resumeLevelLostSpeedModifier > 0f)
        {
            m_bootSpeedHelperUsed = true;
        }
    }

    private void HandleLevelLoading(bool loading)
    {
        // Only the end of loading matters; the spinner was already started in Awake.
        if (!loading)
        {
            m_loadingSpinner.RequestReceived(false);
        }
    }

    private void HandleXPBarFinishedFilling(bool goToReward)
    {
        // When goToReward is true, a reward screen opens instead, and readiness waits for
        // HandleXPRewardClosed.
        if (!goToReward)
        {
            m_readyToFillNextLevel = true;
        }
    }

    private void HandleXPRewardClosed()
    {
        m_readyToFillNextLevel = true;
    }

    protected override void Start()
    {
        base.Start();
        // The XP bar stays hidden while playing; the countdown win reveals it.
        HideXPBar(true);

        //set the music volume here to match the audio being on
        m_level.SetMusicVolume(MonoSingleton<AudioManager>.Instance.AudioEnabled ? 1f : 0f);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEvents.BallsCollided -= HandleBallsCollided;
        GameEvents.LastBallAdded -= HandleLastBallAdded;
        GameEvents.BallAdded -= HandleBallAdded;
        GameEvents.HelpingHandActivated -= HandleHelpingHandActivated;
        GameEvents.LevelsUpdated -= HandleLevelsUpdated;
        GameEvents.LevelLoading -= HandleLevelLoading;

        UIEvents.XPRewardClosed -= HandleXPRewardClosed;
        XPSystemEvents.XPBarFinishedFilling -= HandleXPBarFinishedFilling;

        if (m_level != null)
        {
            Destroy(m_level.gameObject);
            m_level = null;
        }
    }

    protected override void OnDisable()
    {
        // Runs when another screen such as customisation covers this one, hiding the separately
        // owned level objects.
        base.OnDisable();
        m_level.EnableTrackAndBalls(false);
        m_level.EnableSpawnContainer(false);
        m_fillTimer = 0f;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        m_level.EnableTrackAndBalls(true);
        // After a win the spawn container stays hidden, so taps can no longer add balls.
        m_level.EnableSpawnContainer(m_complete == false);
    }

    void HandleHelpingHandActivated()
    {

        MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.HELPING_HAND_REMOVES, 2);

        int numSpawns = m_level.GetNumSpawnPoints();
        int helpingHands = VideoRewards.GetHelpingHandCount(m_levelNumber);
        for (int i = 1; i <= helpingHands; i++)
        {
            m_ballSpawns[numSpawns - i].SetInvalid();
        }
    }

    void HandleLevelsUpdated()
    {
    }

    public void ToggleAudio()
    {
        // The branch taken sets the audio to the opposite state. The transition animation's
        // callback then settles the toggle on its resting clip.
        if (MonoSingleton<AudioManager>.Instance.AudioEnabled)
        {
            MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_TOGGLE_OFF, 2);
            MonoSingleton<AudioManager>.Instance.SetAudioEnable(false);

            m_audioToggleAnimator.Play("AudioOnToOff", ToggleAudioOffAnimFinished);
        }
        else
        {
            MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_TOGGLE_ON, 2);
            MonoSingleton<AudioManager>.Instance.SetAudioEnable(true);

            m_audioToggleAnimator.Play("AudioOffToOn", ToggleAudioOnAnimFinished);
        }

        //set the music volume here to match the audio being on
        m_level.SetMusicVolume(MonoSingleton<AudioManager>.Instance.AudioEnabled ? 1f : 0f);
    }

    void ToggleAudioOffAnimFinished()
    {
        m_audioToggleAnimator.Play("AudioOff");
    }

    void ToggleAudioOnAnimFinished()
    {
        m_audioToggleAnimator.Play("AudioOn");
    }

    /// <summary>
    /// Every interstitial call silences first and unsilences in its completion delegate. The unmute
    /// path refreshes channels from the AudioManager instead of forcing sound on.
    /// </summary>
    public void SilenceGameAudio(bool silence)
    {
        if (silence)
        {
            MonoSingleton<AudioManager>.Instance.MuteForAds();
            m_level.EnableAudioSources(false);
        }
        else
        {
            MonoSingleton<AudioManager>.Instance.UpdateChannels();
            m_level.EnableAudioSources(true);
        }
    }

    public void OnHapticPressed()
    {
        // Flips the setting first, then reads the new value to pick a branch. As a result, the
        // selection haptic fires only when haptics were just turned on.
        MonoSingleton<HapticFeedbackManager>.Instance.SetHapticEnable(!MonoSingleton<HapticFeedbackManager>.Instance.HapticEnabled);

        if (MonoSingleton<HapticFeedbackManager>.Instance.HapticEnabled)
        {
            HapticFeedbackManager.SELECTION_HAPTIC.Trigger(false);

            MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_TOGGLE_ON, 2);
            m_hapticToggleAnimator.Play("HapticOffToOn", ToggleHapticOnAnimFinished);
        }
        else
        {
            
            MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_TOGGLE_OFF, 2);
            m_hapticToggleAnimator.Play("HapticOnToOff", ToggleHapticOffAnimFinished);
        }
    }

    void ToggleHapticOffAnimFinished()
    {
        m_hapticToggleAnimator.Play("HapticOff");
    }

    void ToggleHapticOnAnimFinished()
    {
        m_hapticToggleAnimator.Play("HapticOn");
    }

    void SetHapticButtonState() //set button is called when pause pressed, not when heal was being toggled
    {
        bool buttonState = MonoSingleton<HapticFeedbackManager>.Instance.HapticEnabled;
        if (buttonState)
        {
            m_hapticToggleAnimator.Play("HapticOn");
        }
        else
        {
            m_hapticToggleAnimator.Play("HapticOff");
        }
    }

    /// <summary>
    /// The toggles jump straight to their resting clips with no transition. On devices without
    /// haptic support the haptic toggle is hidden instead.
    /// </summary>
    void ShowPauseMenu()
    {
        m_pauseUI.SetActive(true);
        // A time scale of 0 freezes gameplay, the countdown's WaitForSeconds and the Update fill,
        // since Time.deltaTime becomes 0.
        SetTimeScale(0f);

        MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.AUDIO_SFX_POPUP_APPEARS, 2);

        if (MonoSingleton<AudioManager>.Instance.AudioEnabled)
        {
            m_audioToggleAnimator.Play("AudioOn");
        } 
        else
        {
            m_audioToggleAnimator.Play("AudioOff");
        }

        if (MonoSingleton<HapticFeedbackManager>.Instance.DeviceSupportsHaptic())
        {
            SetHapticButtonState();
        }
        else
        {
            m_hapticToggleAnimator.gameObject.SetActive(false);
        }
    }

    public void HandleBallsCollided()
    {
        // The guard ignores a collision that comes after a win or after an earlier loss.
        if (m_complete == false && m_gameOver == false)
        {
            m_gamePlayFinishTime = Date.GetEpochTimeMills();
            // Adds the current playing stretch to the total before the level ends.
            m_pausedPlayingDuration += Date.GetEpochTimeMills() - m_startLevelPlayingTime;
            m_startLevelPlayingTime = Date.GetEpochTimeMills();

            // A per-level failure counter stored under the level number as a string key;
            // Pause_OnRestartPressed raises it too.
            int numTimes = SaveDataManager.GetInt("times_level_failed", m_levelNumber.ToString());
            SaveDataManager.SetInt("times_level_failed", m_levelNumber.ToString(), numTimes + 1);

            MonoSingleton<LevelManager>.Instance.RecordLevelLostIfNotCompleted(m_levelNumber);

            m_gameOver = true;
            m_countDownUI.gameObject.SetActive(false);
            // Cancels the running countdown so that a win can't follow this loss.
            StopAllCoroutines();
            StartCoroutine(DelayedGameOverScreen());
        }
    }

    public IEnumerator DelayedGameOverScreen()
    {
        LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();

        // gameOverDelay is in seconds of scaled time.
        yield return new WaitForSeconds(settings.gameOverDelay);

        CreateLevelFailedPopup();
    }

    void CreateLevelFailedPopup()
    {

        LevelFailedPopUp popup = PopupBase.ShowPopup<LevelFailedPopUp>("Prefabs/Popups/LevelFailed");

        // ShowPopup can return null, so Init runs only when a popup was created.
        if (popup != null)
        {
            popup.Init(this);
        }

        MonoSingleton<SpecialOfferManager>.Instance.TryShowSpecialOfferAtLocation("location_level_lose_screen", true);
    }

    /// <summary>
    /// Raised once the final ball is placed; the countdown begins only then.
    /// </summary>
    public void HandleLastBallAdded()
    {
        m_countDownUI.gameObject.SetActive(true);
        StartCoroutine(CountDown());
        if (SlowDeviceCheck.IsCheckNeeded())
        {
            SlowDeviceCheck.StartCheck();
        }
    }

    public void HandleBallAdded()
    {
        // m_ballsSpawned is both the next slot index and the "last_beat" analytics count.
        m_ballSpawns[m_ballsSpawned].SetFilled();
        m_ballsSpawned++;

        MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.INGAME_SPAWN_BEAT, 2);
    }

    /// <summary>
    /// Shows 3, 2 and 1 for one second each. From 3, the value drops to 0 after three waits, and
    /// the win branch runs inside the same pass. The loop also rechecks m_gameOver after every
    /// wait.
    /// </summary>
    IEnumerator CountDown()
    {
        while (m_countDown > 0 && m_gameOver == false)
        {
            m_countDownUI.text = m_countDown.ToString();
            MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.INGAME_COUNTDOWN_BEEP, 2);
            yield return new WaitForSeconds(1f);
            m_countDown--;

            if (m_countDown == 0 && m_gameOver == false)
            {
                // Closes the final playing stretch before the win is recorded.
                m_pausedPlayingDuration += Date.GetEpochTimeMills() - m_startLevelPlayingTime;
                m_startLevelPlayingTime = Date.GetEpochTimeMills();

                m_gamePlayFinishTime = Date.GetEpochTimeMills();
                m_levelCompleteUI.SetActive(true);
                m_ballPillUI.SetActive(false);
                m_countDownUI.gameObject.SetActive(false);
                // From here on the collision handler, the spawn container and OnApplicationPause
                // all treat the level as finished.
                m_complete = true;

                MonoSingleton<LevelManager>.Instance.PlayWinSFX();
                GameEvents.SendLevelCompletedEvent();

                IncreaseChallengesComplete();
                // The XP bar is shown before OneFrameDelayedXP starts filling it on the next
                // frame.
                HideXPBar(false);
                StartCoroutine(OneFrameDelayedXP());
                GenerateCrossPromotion(m_crossPromoAmbientContainerGameOverWin, CROSS_PROMOLOCATION_GAMEOVER_WIN);
                m_levelNumberUI.gameObject.SetActive(false);

                if (m_pauseButton != null)
                    m_pauseButton.SetActive(false);

                // Counts the win in "challenges_beaten" and fires the observer trigger with that
                // total.
                TryShowRateUs();

                // Offers are skipped when a popup is already open, and the subscription popup is
                // tried only when no special offer appeared.
                if (!PopupBase.IsTherePopupActive())
                {
                    bool specialOfferShown = MonoSingleton<SpecialOfferManager>.Instance.TryShowSpecialOfferAtLocation("location_level_win_screen", false);
                    bool popupSubscriptionShown = false;
                    if(specialOfferShown == false)
                    {
                        popupSubscriptionShown = LooperPopUpSubscription.CheckLooperShowPopUp();
                    }
                }
            }
        }
    }

    /// <summary>
    /// A counter kept apart from "challenges_beaten"; each win raises both by one.
    /// </summary>
    void IncreaseChallengesComplete()
    {
        int num = SaveDataManager.GetInt("CHALLENGES_COMPLETED", 0);
        num++;
        SaveDataManager.SetInt("CHALLENGES_COMPLETED", num);
    }

    private void GenerateCrossPromotion(Transform parent, string locationString)
    {
        // Availability is checked for the AMBIENT location, while locationString is passed only to
        // the widget's Init.
        bool crossPromoAvailable = MonoSingleton<CrossPromotionManager>.Instance.CanShowCrossPromotionAtLocation(CrossPromotionLocations.AMBIENT);

        if (m_crossPromoAmbientModel != null)
        {
            if (crossPromoAvailable)
            {
                GameObject crossPromo = Instantiate(m_crossPromoAmbientModel, parent);
                crossPromo.GetComponent<CrossPromotionAmbient>().Init(CrossPromotionLocations.AMBIENT, locationString);
            }
        }
    }

    /// <summary>
    /// The two branches mirror each other. When the next level is special, the Home mask fills and
    /// auto-presses Home; otherwise the Next Level mask fills, but only while that button is
    /// active. A nextLevelAutoPressTime of 0 turns auto-press off and just shows the mask full.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();

        if (IsNextLevelSpecial())
        {
            if (settings.nextLevelAutoPressTime == 0)
            {
                m_fillMaskHomeImage.fillAmount = 1f;
            }
            else
            {
                if (m_complete && m_readyToFillNextLevel)
                {
                    // The setting is in milliseconds. For 4000 ms, filltime is 4 s and fillspeed
                    // is 0.25 per second, so at 60 fps each frame adds about 0.0042 and the timer
                    // passes 1 after about 4 s.
                    float filltime = settings.nextLevelAutoPressTime / 1000f;

                    float fillspeed = 1f / (filltime);

                    // The fill pauses while any popup is open and resumes where it stopped.
                    if (!PopupBase.IsTherePopupActive())
                    {
                        if (m_fillTimer > 1f)
                        {
                            // Fires once: past its early return on m_specialLevelCoroutine the
                            // handler clears m_readyToFillNextLevel.
                            Win_OnHomePressed(true);
                        }
                        else
                        {

                            m_fillTimer += Time.deltaTime * fillspeed;
                            m_fillMaskHomeImage.fillAmount = Mathf.Min(m_fillTimer, 1.0f);
                        }
                    }
                }
            }
        }
        else
        {
            if (settings.nextLevelAutoPressTime == 0)
            {
                m_fillMaskNextLevelImage.fillAmount = 1f;
            }
            else
            {
                if (m_complete && m_readyToFillNextLevel && m_nextLevelUI.activeSelf)
                {
                    float filltime = settings.nextLevelAutoPressTime / 1000f;

                    float fillspeed = 1f / (filltime);

                    if (!PopupBase.IsTherePopupActive())
                    {
                        if (m_fillTimer > 1f)
                        {
                            // Update passes auto = true, which changes only the analytics
                            // next_option value.
                            Win_OnNextLevelPressed(true);
                        }
                        else
                        {

                            m_fillTimer += Time.deltaTime * fillspeed;
                            m_fillMaskNextLevelImage.fillAmount = Mathf.Min(m_fillTimer, 1.0f);
                        }
                    }
                }
            }
        }
    }
    
    IEnumerator OneFrameDelayedXP()
    {
        // Waits one frame so that the XP award and saving happen after this frame's win setup.
        yield return null;

        // When no XP was given, nothing will fill the bar, so the auto-press is allowed right
        // away.
        if (!TryGiveXP())
        {
            m_readyToFillNextLevel = true;
        }

        SaveProgress();
    }

    /// <summary>
    /// Returns true only when XP was actually granted; in that case readiness arrives later from
    /// the XP bar or reward events. No XP is given for special levels, when every item is unlocked,
    /// for levels completed before, or when the amount is 0 or less.
    /// </summary>
    bool TryGiveXP()
    {     
        //if all items unlocked, don't give xp
        if (MonoSingleton<XPManager>.Instance.HasUnlockedAllItems() || m_isCurrentLevelSpecial)
        {
            xpGainedText.gameObject.SetActive(false);
            return false;
        }

        if (!MonoSingleton<LevelManager>.Instance.HasCompletedLevelPreviously(m_levelNumber))
        {
            int xpAmount = MonoSingleton<LevelManager>.Instance.GetXPForCurrentLevel();


            if (xpAmount > 0)
            {
                // Sets up the double-XP button with the same amount shown in the gained text.
                m_doubleXPButton.Config(xpAmount, OnDoubleXPPressed);
                xpGainedText.gameObject.SetActive(true);
                xpGainedText.text = string.Format(TextManager.Get("Generic.AddXP"), xpAmount);

                MonoSingleton<XPManager>.Instance.GiveXP(xpAmount);

                return true;
            }
        }

        return false;
    }

    void OnDoubleXPPressed()
    {
        
    }

    void SaveProgress()
    {
        // Special levels may first start the delayed reward and then record completion through
        // LooperSaveManager; standard levels are recorded through LevelManager.
        if (m_isCurrentLevelSpecial)
        {
            GiveSpecialLevelReward();
            LooperSaveManager.SetSpecialLevelComplete(m_levelNumber);
        }
        else
        {
            MonoSingleton<LevelManager>.Instance.CompletedLevel(m_levelNumber);
        }

        // A special next level is stored as available but locked and also unlocked in
        // LevelManager, so the level select screen can play its unlock.
        if (IsNextLevelSpecial())
        {
            LooperSaveManager.SetSpecialLevelAvailableLocked(m_levelNumber + 1);
            MonoSingleton<LevelManager>.Instance.SetNextLevelUnlocked(m_levelNumber + 1);
        }

    }

    bool IsNextLevelSpecial()
    {
        return MonoSingleton<LevelManager>.Instance.IsLevelSpecial(m_levelNumber + 1);
    }

    void TryShowRateUs()
    {
        int completedCount = SaveDataManager.GetInt("challenges_beaten", 0);
        completedCount++;
        SaveDataManager.SetInt("challenges_beaten", completedCount);

        MonoSingleton<MenuObserver>.Instance.FireTrigger(MenuObserver.Triggers.COMPLETED_CHALLENGE, completedCount);
    }

    /// <summary>
    /// Resets all per-level state; it relies on m_level from Awake. A slot is enabled when i &lt;
    /// spawnPoints and invalid when i ≥ spawnPoints - helpingHands. For example, with 8 widgets, 6
    /// points and 1 helping hand, slots 0 to 5 are enabled, slot 5 is invalid, and slots 6 and 7
    /// are disabled and invalid.
    /// </summary>
    public void Configure(int levelNumber, LooperServerObject.Level level, bool specialLevel = false)
    {
        m_pausedPlayingDuration = 0;
        // Starts the first playing stretch of this level.
        m_startLevelPlayingTime = Date.GetEpochTimeMills();

        m_levelNumberUI.gameObject.SetActive(true);
        m_levelNumberUI.text = string.Format(TextManager.Get("GameplayScreen.Level"), (levelNumber + 1).ToString()); //level numbers are zero indexed internally
        if (m_pauseButton != null)
        {
            m_pauseButton.SetActive(true);
        }
        m_levelNumber = levelNumber;
        m_levelServer = level;
        m_isCurrentLevelSpecial = specialLevel;
        // SendGameOverEvent later reads the level number back from LevelManager, not from
        // m_levelNumber.
        MonoSingleton<LevelManager>.Instance.SetCurrentLevel(levelNumber);
        m_level.Init(m_levelServer);
        int spawnPoints = m_level.GetNumSpawnPoints();

        for (int i = 0; i < m_ballSpawns.Length; i++)
        {
            m_ballSpawns[i].SetEnabled(i < spawnPoints);
            m_ballSpawns[i].SetEmpty();
            if (i >= spawnPoints - VideoRewards.GetHelpingHandCount(m_levelNumber))
            {
                m_ballSpawns[i].SetInvalid();
            }
        }
        m_pauseUI.SetActive(false);
        m_gameOverUI.SetActive(false);
        m_countDownUI.gameObject.SetActive(false);
        m_levelCompleteUI.SetActive(false);
        m_ballPillUI.SetActive(true);
        m_ballsSpawned = 0;
        m_countDown = 3;
        m_gameOver = false;
        m_complete = false;

        // When there is no valid next level, or this is the last standard level of its world, the
        // Next Level button is hidden and the parent's first child moves to the end of the layout
        // order.
        if (MonoSingleton<LevelManager>.Instance.IsLevelValid(levelNumber + 1) == false || MonoSingleton<LevelManager>.Instance.IsLevelIndexLastStandardLevelInWorld(levelNumber) == true)
        {
            m_nextLevelUI.SetActive(false);
            m_nextLevelUI.transform.parent.GetChild(0).SetAsLastSibling();
        }

        GameEvents.SendLevelStartedEvent();
        HideXPBar(true);
    }

    public void OnPausePressed()
    {
        MonoSingleton<CallAndroidHelper>.Instance.CallAndroid("100", null);

        ShowPauseMenu();

        // Pausing closes the current playing stretch; OnContinuePressed opens a new one.
        m_pausedPlayingDuration += Date.GetEpochTimeMills() - m_startLevelPlayingTime;
        m_startLevelPlayingTime = Date.GetEpochTimeMills();
    }

    public void OnScreenPressed()
    {
        // Each tap asks the level to spawn; HandleBallAdded reacts only when the level raises
        // BallAdded.
        m_level.Spawn();
    }

    public int GetLevelNumber()
    {
        return m_levelNumber;
    }

    void SetUpLevel(int levelNum)
    {
        // The screen returned by ReplaceScreen is configured, so the new level's state lands on
        // that instance, which may not be this one.
        GameplayScreen screen = (GameplayScreen)LooperScreenManager.ReplaceScreen(LooperScreenManager.Screen.GAME_SCREEN);

        LooperServerObject.Level level = MonoSingleton<LevelManager>.Instance.GetLevel(levelNum);

        bool special = MonoSingleton<LevelManager>.Instance.IsLevelSpecial(levelNum);

        screen.Configure(levelNum, level, special);

    }

    public void Restart()
    {
        // Time is restored first, since Restart can be reached from the frozen pause menu.
        SetTimeScale(1f);
        MonoSingleton<AudioManager>.Instance.PlayOneShot(SFX_SELECT, 2);
        SetUpLevel(m_levelNumber);
    }

    public void Home()
    {
        // The XP bar is interrupted before leaving; NextAction runs as its callback.
        m_XPBarGO.InterruptBar(NextAction, true);
        
    }

    void NextAction()
    {
        MonoSingleton<CallAndroidHelper>.Instance.CallAndroid("100", null);
        SetTimeScale(1f);
        MonoSingleton<AudioManager>.Instance.PlayOneShot(SFX_HOME, 2);

        // After a win that unlocks a special level, the level select screen must end up visible so
        // it can play the unlock. It is reached by popping when the stack holds more than one
        // screen, or else by replacing.
        if (IsNextLevelSpecial() && m_complete) //if next level is special return to level select
        {
            //when we beat a special level, we need to keup up on the level select screen as the returning screen
            LevelSelectScreenLooper levelSelectScreen;
            if (MonoSingleton<ScreenManager>.Instance.GetScreenStackCount() > 1)
            {
                LooperScreenManager.PopScreen();
                UI.Screen currentScreen = MonoSingleton<ScreenManager>.Instance.GetCurrentScreen();
                levelSelectScreen = currentScreen.GetComponent<LevelSelectScreenLooper>();
            }
            else
            {
                UI.Screen currentScreen = LooperScreenManager.ReplaceScreen(LooperScreenManager.Screen.LEVEL_SELECT_SCREEN);
                levelSelectScreen = currentScreen.GetComponent<LevelSelectScreenLooper>();
            }

            if (levelSelectScreen != null)
            {
                levelSelectScreen.SpecialLevelUnlock(m_levelNumber + 1);
            }
        }
        else
        {
            //if those are on top of game screen, return to screen below when press HOME
            if(MonoSingleton<ScreenManager>.Instance.GetScreenStackCount() > 1)
            {
                LooperScreenManager.PopScreen();
            } else  //fall back, just go to start screen
            {
                LooperScreenManager.ReplaceScreen(LooperScreenManager.Screen.START_SCREEN);
            }
         
        }
        // Unity's overloaded null check treats the destroyed object as null, so OnDestroy's check
        // then skips it.
        Destroy(m_level.gameObject);
    }

    /// <summary>
    /// Leaving from the pause menu is reported as a failure and lowers the dynamic difficulty.
    /// </summary>
    public void Pause_OnHomePressed()
    {
        MonoSingleton<CallAndroidHelper>.Instance.CallAndroid("100", null);
        m_gamePlayFinishTime = Date.GetEpochTimeMills();
        SendGameOverEvent("failed", "pause", "home");
        LooperSaveManager.DecreaseDynamicDifficulty();
        MonoSingleton<AudioManager>.Instance.PlayOneShot(SFX_SELECT, 2);
        SilenceGameAudio(true);
        GameSettingsUtils.ShowGameInterstitial("pause_home", delegate {
            SilenceGameAudio(false);
            Home();
        });
    }

    public void Win_OnHomePressed(bool auto)
    {
        // Blocked while a special reward is pending; otherwise it reports a completion and raises
        // the difficulty.
        if (m_specialLevelCoroutine != null)
        {
            return;
        }
        m_readyToFillNextLevel = false;

        SendGameOverEvent("complete", "complete", auto ? "auto_home" : "home");

        LooperSaveManager.IncreaseDynamicDifficulty();

        MonoSingleton<AudioManager>.Instance.PlayOneShot(SFX_SELECT, 2);
        SilenceGameAudio(true);
        GameSettingsUtils.ShowGameInterstitial("you_win_home", delegate {
            SilenceGameAudio(false);
            Home();
        });
    }

    /// <summary>
    /// Restarting from pause counts as a failure both in analytics and in the per-level failure
    /// counter.
    /// </summary>
    public void Pause_OnRestartPressed()
    {
        m_gamePlayFinishTime = Date.GetEpochTimeMills();
        SendGameOverEvent("failed", "pause", "retry");
        LooperSaveManager.DecreaseDynamicDifficulty();
        MonoSingleton<AudioManager>.Instance.PlayOneShot(SFX_SELECT, 2);
        SilenceGameAudio(true);
        GameSettingsUtils.ShowGameInterstitial("pause_restart", delegate {
            SilenceGameAudio(false);
            Restart();
        });

        int numTimes = SaveDataManager.GetInt("times_level_failed", m_levelNumber.ToString());
        SaveDataManager.SetInt("times_level_failed", m_levelNumber.ToString(), numTimes + 1);

    }
    /// <summary>
    /// A win restart reports completion but does not change the dynamic difficulty.
    /// </summary>
    public void Win_OnRestartPressed()
    {
        if (m_specialLevelCoroutine != null)
        {
            return;
        }

        SendGameOverEvent("complete", "complete", "retry");
        MonoSingleton<AudioManager>.Instance.PlayOneShot(SFX_SELECT, 2);

        m_XPBarGO.InterruptBar(WinOnRestart, true);
    }

    void WinOnRestart()
    {
        SilenceGameAudio(true);
        GameSettingsUtils.ShowGameInterstitial("you_win_restart", delegate {
            SilenceGameAudio(false);
            Restart();
        });
    }

    public void OnCustomisePressed()
    {
        if (m_specialLevelCoroutine != null)
        {
            return;
        }

        MonoSingleton<CallAndroidHelper>.Instance.CallAndroid("101", null);

        m_XPBarGO.InterruptBar(OnCustomise, true);
    }

    /// <summary>
    /// The level objects are hidden before the customisation screen is pushed over this one.
    /// </summary>
    void OnCustomise()
    {
        Dispatcher.SendEvent("cosmetics_pressed");
        MonoSingleton<AudioManager>.Instance.PlayOneShot(SFX_SELECT, 2);
        m_level.EnableTrackAndBalls(false);
        m_level.EnableSpawnContainer(false);
        LooperScreenManager.PushScreen(LooperScreenManager.Screen.CUSTOMIZATION_SCREEN);
    }

    /// <summary>
    /// Restores the level the same way OnEnable does, keeping spawns off after a win.
    /// </summary>
    void OnCustomiseClose()
    {
        m_level.EnableTrackAndBalls(true);
        m_level.EnableSpawnContainer(m_complete == false);
    }

    public void OnContinuePressed()
    {
        SetTimeScale(1f);
        MonoSingleton<AudioManager>.Instance.PlayOneShot(SFX_CONTINUE, 2);
        m_pauseUI.SetActive(false);

        // Starts a new playing stretch; the pause already added the previous one.
        m_startLevelPlayingTime = Date.GetEpochTimeMills();
    }

    /// <summary>
    /// Unity calls this when the app is backgrounded or resumed. The auto-pause applies only
    /// mid-level, after the tutorial, and when the pause menu isn't already open. Resuming restarts
    /// the stretch clock but leaves the menu open.
    /// </summary>
    public void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            bool tutCompleted = SaveDataManager.GetBool("tutorial_completed");
            if (m_gameOver == false && m_complete == false)
            {
                if (tutCompleted && !m_pauseUI.activeSelf)
                {
                    m_pauseUI.SetActive(true);
                    SetTimeScale(0f);

                    m_pausedPlayingDuration += Date.GetEpochTimeMills() - m_startLevelPlayingTime;
                    m_startLevelPlayingTime = Date.GetEpochTimeMills();
                }
            }
        }
        else
        {
            m_startLevelPlayingTime = Date.GetEpochTimeMills();
        }
    }

    public void OnSkipLevelPressed()
    {
        // Moves to the next index and loads it on a fresh screen, with no analytics or difficulty
        // change.
        m_levelNumber += 1;
        SetUpLevel(m_levelNumber);
    }

    void SetTimeScale(float time)
    {
        Time.timeScale = time;
    }

    /// <summary>
    /// A button press uses auto = false; the XP bar is interrupted before NextLevelAction runs.
    /// </summary>
    public void Win_OnNextLevelPressed(bool auto = false)
    {
        if (m_specialLevelCoroutine != null)
        {
            return;
        }

        MonoSingleton<AudioManager>.Instance.PlayOneShot(SFX_SELECT, 2);

        m_XPBarGO.InterruptBar(delegate { NextLevelAction(auto); }, true);
    }

    void NextLevelAction(bool auto)
    {
        m_readyToFillNextLevel = false;
        SendGameOverEvent("complete", "complete", auto ? "auto_next_level" : "next_level");
        SilenceGameAudio(true);
        GameSettingsUtils.ShowGameInterstitial("you_win_next_level", delegate {
            SilenceGameAudio(false);
            NextLevel();
        });
    }

    void NextLevel()
    {
        MonoSingleton<AudioManager>.Instance.PlayOneShot(SFX_NEXT, 2);

        LooperSaveManager.IncreaseDynamicDifficulty();
        // For a special next level, control returns to the screen below, expected to be level
        // select, to unlock it. Otherwise the index advances and Restart loads it.
        if (IsNextLevelSpecial())
        {
            MonoSingleton<ScreenManager>.Instance.PopScreen();
            LevelSelectScreenLooper screen = MonoSingleton<ScreenManager>.Instance.GetCurrentScreen().GetComponent<LevelSelectScreenLooper>();
            if (screen != null)
            {

                screen.SpecialLevelUnlock(m_levelNumber + 1);

            }
            Destroy(m_level.gameObject);
            
        }
        else
        {
            m_levelNumber += 1;
            Restart();
        }
    }

    /// <summary>
    /// Builds one analytics event from the level data, the settings and the video-reward state.
    /// Speed is the configured start speed unless dynamic difficulty is active, in which case the
    /// saved value is used with the start speed as default. Time values are in milliseconds.
    /// </summary>
    public void SendGameOverEvent(string status, string cause, string nextOption)
    {
        List<Dispatcher.Param> param = new List<Dispatcher.Param>();

        LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();

        int numBeats = m_levelServer.beats == null ? 0 : m_levelServer.beats.Length;
        float speed = settings.dynamicDifficulty.startSpeed;
        if (settings.dynamicDifficulty.active)
        {
            speed = SaveDataManager.GetFloat("dynamic_difficulty", speed);
        }

        BeatAccessor selectedBeat = (BeatAccessor)MonoSingleton<InventoryItemThemeManager>.Instance.GetCurrentlyEquippeditemFromCatagory("beat");

        long timePlayed = m_gamePlayFinishTime - m_gamePlayStartTime;

        int levelNumber = MonoSingleton<LevelManager>.Instance.GetCurrentLevel();
        param.Add(new Dispatcher.Param("level_number", levelNumber));
        param.Add(new Dispatcher.Param("level_id", m_levelServer.objectID));
        param.Add(new Dispatcher.Param("total_beats", numBeats));
        param.Add(new Dispatcher.Param("last_beat", m_ballsSpawned));
        param.Add(new Dispatcher.Param("status", status));
        param.Add(new Dispatcher.Param("speed", speed));
        param.Add(new Dispatcher.Param("beat_id", selectedBeat.clientID));
        param.Add(new Dispatcher.Param("cause", cause));
        param.Add(new Dispatcher.Param("next_option", nextOption));
        // Whenever the status is "complete", this reports GetXPForCurrentLevel.
        param.Add(new Dispatcher.Param("xp_awarded", status == "complete" ? MonoSingleton<LevelManager>.Instance.GetXPForCurrentLevel() : 0));

        param.Add(new Dispatcher.Param("see_solution", VideoRewards.IsSolutionActive(levelNumber)));
        param.Add(new Dispatcher.Param("slow_down", VideoRewards.IsSlowDownActive(levelNumber)));
        param.Add(new Dispatcher.Param("helping_hand", VideoRewards.GetHelpingHandCount(levelNumber)));

        param.Add(new Dispatcher.Param("time", timePlayed));
        param.Add(new Dispatcher.Param("reboot_helper", m_bootSpeedHelperUsed));
        param.Add(new Dispatcher.Param("time_spent", m_pausedPlayingDuration)); 

        Dispatcher.SendEvent("looper_game_over_stats", param.ToArray());
    }

    void GiveSpecialLevelReward()
    {
        // Rewards only the first completion of a special level.
        if (MonoSingleton<LevelManager>.Instance.HasCompletedLevelPreviously(m_levelNumber))
        {
            return;
        }

        LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();

        bool giveRarityItem = false;
        bool showRewardScreen = false;

        // An item is given when any item of the configured rarities is still locked. Failing that,
        // the reward screen still opens without an item while anything is locked. When everything
        // is unlocked, no coroutine starts and the win buttons stay usable.
        if (MonoSingleton<XPManager>.Instance.GetNumOfItemsInRarityLeftToUnlock(settings.specialLevelGiveAwayRarityCodes) > 0)
        {
            giveRarityItem = true;
            showRewardScreen = true;
        }
        else if (!MonoSingleton<XPManager>.Instance.HasUnlockedAllItems())
        {
            giveRarityItem = false;
            showRewardScreen = true;
        }

        if(showRewardScreen)
        {
            m_specialLevelCoroutine = StartCoroutine(GiveSpecialLevelRewardAfterDelay(giveRarityItem, settings.specialLevelPrizeGiveAwayDelay));
        }
    }

    /// <summary>
    /// The delay is in seconds of scaled time. rewardItem stays null when no rarity item was
    /// requested.
    /// </summary>
    IEnumerator GiveSpecialLevelRewardAfterDelay(bool getItemWithRarity, float delay)
    {
        yield return new WaitForSeconds(delay);

        EvrarioObjects.InventoryItem rewardItem = null;
        if(getItemWithRarity)
        {
            LooperServerObject.LooperGameSettings settings = LooperGameSettingsManager.Instance.GetGameSettings();
            rewardItem = MonoSingleton<XPManager>.Instance.GetItemBasedOnRarity(settings.specialLevelGiveAwayRarityCodes);
        }

        UI.Screen rewardScreen = MonoSingleton<ScreenManager>.Instance.PushScreen(m_rewardScreen);

        XPRewardScreen rewardEarnt = rewardScreen.gameObject.GetComponent<XPRewardScreen>();
        rewardEarnt.Config(RewardScreenClose, rewardItem, false, true);

        // Cleared last, after the reward screen is pushed, which unblocks the win buttons.
        m_specialLevelCoroutine = null;
    }

    void RewardScreenClose()
    {
        // Pops the reward screen pushed by GiveSpecialLevelRewardAfterDelay.
        LooperScreenManager.PopScreen();
    }

}
