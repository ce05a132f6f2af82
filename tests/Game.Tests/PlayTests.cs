/*
 * Drives the game frame by frame through World to check gameplay: opening levels, tapping to place
 * beats, collisions, winning, losing, pausing, reward widgets and dynamic difficulty. The helpers
 * at the top read level state, failure counts and private fields by reflection. FirstStart and
 * Open bring the game to a GameplayScreen, either through the first-start tutorial or by pushing
 * the game screen after the tutorial is marked done. Tap and Lose are built on Press and Wait, so
 * every assertion runs after simulated frames at 60 per second. Each test gets the fresh save
 * folder and boot scene that World's constructor sets up.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Core.Audio;
using Core.Utils;
using UI.Popups;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = BucketProgress.LevelState;

namespace Game.Tests
{
    public class PlayTests : World
    {
        static State St(int level) => Levels.GetLevelState(level);
        /// <summary>
        /// The failure counter is stored per level, keyed by the level number as a string, so level
        /// 2 reads the "2" entry under "times_level_failed".
        /// </summary>
        static int Failed(int level) => SaveDataManager.GetInt("times_level_failed", level.ToString());
        /// <summary>
        /// GetField returns null for a wrong field name, so GetValue then throws and the test fails
        /// rather than silently reading a default value.
        /// </summary>
        static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        /// <summary>
        /// The track's current speed, compared across opens to see the effects of difficulty,
        /// slow-down and earlier losses.
        /// </summary>
        static float Speed() => Get<float>(Find<Track>(), "m_trackSpeed");
        /// <summary>
        /// activeInHierarchy counts a child as shown only when every parent is active too; a wrong
        /// path makes Find return null, so the call throws.
        /// </summary>
        static bool Shown(Component c, string path) => c.transform.Find(path).gameObject.activeInHierarchy;
        /// <summary>
        /// Live balls are those with an enabled collider; Balls(false) returns the ones without,
        /// such as the example balls counted in RewardsApplyAndSkipOpensTheNextLevel.
        /// </summary>
        static Ball[] Balls(bool live) => UnityEngine.Object.FindObjectsOfType<Ball>().Where(b => b.GetComponent<Collider2D>().enabled == live).ToArray();

        // First start: the info screen and the VIP popup closed over the tutorial level.
        GameplayScreen FirstStart()
        {
            // The info screen is closed first, then the full-screen VIP popup; the one second of
            // frames afterwards lets the tutorial level settle before the screen type is checked.
            Press(Find<ButtonFunc>().OnClick);
            Press(Find<LooperFullScreenSubscription>().OnClosePressed);
            Wait(1f);
            return Assert.IsType<GameplayScreen>(CurrentScreen());
        }

        // A returning player opens the level as a level cell does.
        GameplayScreen Open(int level, bool fromLevelSelect = false, bool special = false)
        {
            // The null-conditional calls let Open run whether or not these boot popups exist; they
            // are called directly, so no frame passes.
            Find<ButtonFunc>()?.OnClick();
            // With the flag set before Restart, the boot goes to the start screen rather than to
            // the tutorial.
            SaveDataManager.SetBool("tutorial_completed", true);
            Restart();
            Find<LooperFullScreenSubscription>()?.OnClosePressed();
            if (fromLevelSelect)
            {
                // Going through Play leaves the level select screen under the game screen, so
                // leaving the failed popup for home lands on LevelSelectScreenLooper.
                Press(Find<StartScreen>().OnPlayPressed);
            }
            // The game screen is pushed and configured the way a level cell does it, with the
            // special flag passed through unchanged.
            GameplayScreen screen = (GameplayScreen)LooperScreenManager.PushScreen(LooperScreenManager.Screen.GAME_SCREEN);
            screen.Configure(level, Levels.GetLevel(level), special);
            Wait(1f);
            return screen;
        }

        /// <summary>
        /// Each tap is a Press followed by gap seconds; with a gap of 0 only the single frame
        /// inside Press passes, so two taps land on consecutive frames.
        /// </summary>
        void Tap(GameplayScreen screen, int taps, float gap)
        {
            for (int i = 0; i < taps; i++)
            {
                Press(screen.OnScreenPressed);
                Wait(gap);
            }
        }

        // Two beats at once on one spawn point collide; the popup follows after gameOverDelay.
        LevelFailedPopUp Lose(GameplayScreen screen)
        {
            // Waiting 1.1 s goes just past the window that
            // CollidingBeatsOpenTheFailedPopupThatRetriesOrLeaves pins between 0.9 s and 1.1 s;
            // Last takes the newest popup.
            Tap(screen, 2, 0f);
            Wait(1.1f);
            return Assert.IsType<LevelFailedPopUp>(PopupBase.GetOpenPopups().Last());
        }

        [Fact]
        public void TutorialStepsAdvanceAndPlaceBeats()
        {
            // On a fresh save only the tutorial level is playable.
            Assert.Equal(State.UNLOCKED, St(0));
            Assert.Equal(State.LOCKED, St(1));
            FTUE ftue = Find<FTUE>();
            FirstStart();
            Assert.Contains("all 3 beats", ftue.transform.Find("Step1/Text").GetComponent<Text>().text);
            Assert.Contains("remaining 2 beats", ftue.transform.Find("Step2/Text").GetComponent<Text>().text);

            // Live ball counts after each of the four tutorial clicks; the second click leaves the
            // count at one.
            int[] placed = { 1, 1, 2, 3 };
            for (int i = 0; i < 4; i++)
            {
                Assert.True(Shown(ftue, "Step" + i));
                Press(ftue.OnClick);
                Assert.Equal(placed[i], Balls(true).Length);
                // After the second click there is no wait, so the third click follows at once; the
                // other steps get one second.
                Wait(i == 1 ? 0f : 1f);
            }
            Assert.False(ftue.gameObject.activeSelf);
            // Three seconds let the level finish, after which the tutorial flag is saved, level 0
            // is completed and level 1 is unlocked.
            Wait(3f);

            Assert.True(SaveDataManager.GetBool("tutorial_completed"));
            Assert.Equal(State.COMPLETED, St(0));
            Assert.Equal(State.UNLOCKED, St(1));
        }

        /// <summary>
        /// exit picks an action from the exits array below; opened is the level number of the
        /// resulting gameplay screen, or -1 when the result is not a gameplay screen.
        /// </summary>
        [Theory]
        [InlineData(0, "auto_next_level", 2)]
        [InlineData(1, "next_level", 2)]
        [InlineData(2, "retry", 1)]
        [InlineData(3, "home", -1)] // the start screen
        public void BeatsFillTheirSpawnPointsInOrderAndTheCountdownWins(int exit, string option, int opened)
        {
            GameplayScreen screen = Open(1);
            LooperServerObject.Level level = Levels.GetLevel(1);
            SpawnPoint[] points = UnityEngine.Object.FindObjectsOfType<SpawnPoint>();
            AudioSource[] music = Find<Level>().GetComponents<AudioSource>();
            for (int i = 0; i < 3; i++)
            {
                // The spawn point for each beat comes from the level data, and its animator must
                // already be on before the tap.
                SpawnPoint at = points[level.beats[i].spawnPointIndex];
                Assert.Equal("On", at.GetComponent<UI.UIAnimator>().CurrentAnimation);
                Press(screen.OnScreenPressed);
                // The new ball must appear within 0.2 units of its spawn point.
                Assert.True(Vector3.Distance(at.transform.position, Balls(true).Last().transform.position) < 0.2f);
                Assert.True(Shown(screen, "BallPill/Ball" + i + "/fill"));
                // After beat i exactly one music layer, layer i, is at full volume.
                Assert.Equal(new[] { i }, Enumerable.Range(0, music.Length).Where(j => music[j].volume == 1f));
                Wait(1f);
            }
            // One second after the third beat the countdown reads 2, and 2.1 more seconds reach
            // the win.
            Assert.Equal("2", Get<Text>(screen, "m_countDownUI").text);
            Wait(2.1f);

            Assert.True(Shown(screen, "LevelComplete"));
            Assert.Equal("+50 XP", Get<Text>(screen, "xpGainedText").text);
            Assert.Equal(State.COMPLETED, St(1));
            Assert.Equal(State.UNLOCKED, St(2));
            // The order follows exit: 0 waits 5.2 s for the automatic advance, 1 presses next, 2
            // restarts and 3 goes home.
            Action[] exits = { () => Wait(5.2f), () => screen.Win_OnNextLevelPressed(false), screen.Win_OnRestartPressed, () => screen.Win_OnHomePressed(false) };
            string log = Output(() => Press(exits[exit]));
            Assert.Contains("looper_game_over_stats level_number=1 level_id=level_02 total_beats=3 last_beat=3 status=complete", log);
            Assert.Contains("next_option=" + option, log);
            Assert.NotSame(screen, CurrentScreen());
            // For the home row the current screen is not a GameplayScreen, so the cast gives null
            // and ?? turns it into -1.
            Assert.Equal(opened, (CurrentScreen() as GameplayScreen)?.GetLevelNumber() ?? -1);
        }

        [Fact]
        public void TheLastLevelsWinScreenStaysWithNoNextLevel()
        {
            // GetNumLevels() - 1 is the zero-based index of the last level, opened with special
            // set.
            GameplayScreen screen = Open(Levels.GetNumLevels() - 1, false, true);
            Tap(screen, Levels.GetLevel(Levels.GetNumLevels() - 1).beats.Length, 1f);
            Wait(4f);
            // The XP reward screen comes up over the win screen and must be closed first.
            Press(Assert.IsType<Core.XP.XPRewardScreen>(CurrentScreen()).OnClosePressed);
            // Waiting past the 5.2 s automatic advance shows that nothing replaces the screen when
            // there is no next level.
            Wait(5.2f);
            Assert.Same(screen, CurrentScreen());
            Assert.True(Shown(screen, "LevelComplete"));
            // The label is one-based, as "Level 1" is for index 0.
            Assert.Equal("Level 20", Get<Text>(screen, "m_levelNumberUI").text);
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(false, true)]
        [InlineData(true, true)]
        public void CollidingBeatsOpenTheFailedPopupThatRetriesOrLeaves(bool firstStart, bool home)
        {
            // The first start plays tutorial level 0, the other rows play level 2 from level
            // select, so going home reaches different screens.
            GameplayScreen screen = firstStart ? FirstStart() : Open(2, true);
            int level = screen.GetLevelNumber();
            Tap(screen, 2, 0f);
            // The failure is counted at the collision, before the popup appears.
            Assert.Equal(1, Failed(level));
            Wait(0.9f);
            Assert.Empty(PopupBase.GetOpenPopups());
            Wait(0.2f);
            LevelFailedPopUp popup = Assert.IsType<LevelFailedPopUp>(Assert.Single(PopupBase.GetOpenPopups()));

            Press(home ? popup.OnHomePressed : popup.OnRetryPressed);

            Assert.Empty(PopupBase.GetOpenPopups());
            // One lose-and-leave ends at 0.95, while a pause restart followed by a pause home ends
            // at 0.9 in PauseStopsTimeAndItsMenuWorks.
            Assert.Equal(0.95f, SaveDataManager.GetFloat("dynamic_difficulty"), 3);
            Assert.NotSame(screen, CurrentScreen());
            // Retry opens a new gameplay screen; home leads to the start screen after the first
            // start and to level select otherwise.
            Assert.IsType(!home ? typeof(GameplayScreen) : firstStart ? typeof(StartScreen) : typeof(LevelSelectScreenLooper), CurrentScreen());
        }

        [Fact]
        public void PauseStopsTimeAndItsMenuWorks()
        {
            GameplayScreen screen = Open(1);
            // One beat and 0.1 s of frames give a ball that is already moving.
            Tap(screen, 1, 0.1f);
            Transform ball = Balls(true)[0].transform;
            Press(screen.OnPausePressed);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Shown(screen, "Pause"));
            Vector3 at = ball.position;
            Wait(1f);
            // With timeScale at 0 a whole second of frames leaves the ball where it was.
            Assert.Equal(at, ball.position);
            Press(screen.ToggleAudio);
            Press(screen.ToggleAudio);
            AudioSource[] music = Find<Level>().GetComponents<AudioSource>();
            Assert.Equal(new[] { 0 }, Enumerable.Range(0, music.Length).Where(j => music[j].volume == 1f)); // the one layer earned
            Press(screen.ToggleAudio);
            Press(screen.OnHapticPressed);

            Press(screen.OnContinuePressed);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Shown(screen, "Pause"));
            Wait(0.1f);
            // After continuing, 0.1 s of frames moves the ball again.
            Assert.NotEqual(at, ball.position);

            Press(screen.OnPausePressed);
            // Restarting from pause counts as a failure and replaces the screen.
            Press(screen.Pause_OnRestartPressed);
            screen = Assert.IsType<GameplayScreen>(CurrentScreen());
            Assert.Equal(1, Failed(1));
            Press(screen.OnPausePressed);
            Press(screen.Pause_OnHomePressed);
            Assert.IsType<StartScreen>(CurrentScreen());
            Assert.Equal(0.9f, SaveDataManager.GetFloat("dynamic_difficulty"), 3);

            Restart();
            Assert.False(MonoSingleton<AudioManager>.Instance.AudioEnabled);
            Assert.False(MonoSingleton<HapticFeedbackManager>.Instance.HapticEnabled);
        }

        [Fact]
        public void RewardsApplyAndSkipOpensTheNextLevel()
        {
            GameplayScreen screen = Open(0);
            // Two losses on level 0 reach the loss counts that offer the reward widgets.
            Press(Lose(screen).OnRetryPressed);
            Press(Lose(Assert.IsType<GameplayScreen>(CurrentScreen())).OnRetryPressed);
            screen = Assert.IsType<GameplayScreen>(CurrentScreen());
            Wait(1f);
            float speed = Speed();
            // With no network the slow-down stays off and a no-connection popup must be
            // acknowledged.
            Application.internetReachability = NetworkReachability.NotReachable;
            Press(Find<SlowDownWidget>().OnPressed);
            Assert.False(VideoRewards.IsSlowDownActive(0));
            Press(Assert.IsType<PopupNoConnection>(PopupBase.GetOpenPopups().Last()).OnOKPressed);
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

            Press(Find<HelpingHandWidget>().OnPressed);
            Press(Find<SlowDownWidget>().OnPressed);
            Assert.Contains("Ad: rewarded video solution_reward", Output(() => Press(Find<SolutionWidget>().OnPressed)));
            // Ball 2 shows its invalid marker after the rewards are used.
            Assert.True(Shown(screen, "BallPill/Ball2/invalid"));
            // The slow-down reward scales the speed measured before it by 0.6.
            Assert.Equal(speed * 0.6f, Speed(), 3);
            Find<Level>().SpawnExample(); // example balls laid over each other never collide
            Wait(0.5f);
            // Six example balls are present with their colliders disabled.
            Assert.Equal(6, Balls(false).Length);
            // Using rewards leaves the failure count at the two losses.
            Assert.Equal(2, Failed(0));

            bool last = false;
            GameEvents.LastBallAdded += () => last = true;
            LevelFailedPopUp popup = Lose(screen);
            Assert.True(last);
            // After the third loss the failed popup offers a skip, which completes level 0 and
            // opens level 1.
            Assert.True(Shown(popup, "ButtonSkip"));
            Assert.Contains("skip_level_accepted", Output(() => Press(popup.PressedSkipButton)));

            Assert.Equal(State.COMPLETED, St(0));
            Assert.Equal(1, Assert.IsType<GameplayScreen>(CurrentScreen()).GetLevelNumber());
        }

        [Theory]
        [InlineData(false, 0.5f)]
        [InlineData(true, 1f)]
        public void ALevelLostAndNotWonIsSlowerOnTheNextStart(bool won, float factor)
        {
            Lose(Open(2));
            // The speed is read on the screen where the loss happened, as the baseline.
            float speed = Speed();
            if (won)
            {
                Levels.CompletedLevel(2);
            }
            Open(2);
            // Reopening after a loss without a win halves the speed, while a win in between keeps
            // it; the third open is back at the baseline, so the change lasts one start.
            Assert.Equal(speed * factor, Speed(), 3);
            Open(2);
            Assert.Equal(speed, Speed(), 3);
        }

        [Theory]
        [InlineData(0, State.LOCKED, State.UNLOCKED)]
        [InlineData(18, State.LOCKED, State.AVAILABLE_LOCKED)]
        [InlineData(18, State.UNLOCKED, State.UNLOCKED)]
        [InlineData(12, State.COMPLETED, State.COMPLETED)]
        public void CompletingUnlocksTheNextWithoutLoweringIt(int level, State before, State after)
        {
            // The next level's state is set first to show that completing raises it but never
            // lowers it.
            BucketProgress.SetLevelState(level + 1, before);
            Levels.CompletedLevel(level);
            Assert.Equal(State.COMPLETED, St(level));
            // For level 19 a locked state becomes AVAILABLE_LOCKED rather than UNLOCKED; an
            // unlocked or completed state is kept.
            Assert.Equal(after, St(level + 1));
            Assert.Equal(level == 0, SaveDataManager.GetBool("tutorial_completed"));
        }

        [Theory]
        [InlineData(1.2f, true, 1.25f)]
        [InlineData(1.25f, true, 1.25f)]
        [InlineData(0.8f, false, 0.75f)]
        [InlineData(0.75f, false, 0.75f)]
        public void DynamicDifficultyStaysInBoundsAndSetsTheSpeed(float start, bool up, float expected)
        {
            SaveDataManager.SetFloat("dynamic_difficulty", start);
            (up ? (Action)LooperSaveManager.IncreaseDynamicDifficulty : LooperSaveManager.DecreaseDynamicDifficulty)();
            Assert.Equal(expected, SaveDataManager.GetFloat("dynamic_difficulty"), 3);
            Open(1);
            // Speed is m_totalDistance × 0.25 × difficulty, so at 1.25 it is m_totalDistance ×
            // 0.3125.
            Assert.Equal(Get<float>(Find<Track>(), "m_totalDistance") * 0.25f * expected, Speed(), 3);
        }

        [Theory]
        [InlineData(2, 0, false, false, false, false, false)]
        [InlineData(2, 1, false, true, true, false, true)]
        [InlineData(2, 2, false, true, true, true, true)]
        [InlineData(2, 2, true, true, true, true, false)]
        [InlineData(4, 2, false, false, true, true, true)]
        public void RewardsAreOfferedAfterTheirLossThresholds(int level, int lost, bool completed, bool hand, bool slow, bool solution, bool skip)
        {
            // The loss count is preset so that opening the level reads it at once.
            SaveDataManager.SetInt("times_level_failed", level.ToString(), lost);
            if (completed)
            {
                Levels.CompletedLevel(level);
            }
            string log = Output(() => Open(level));
            GameplayScreen screen = Find<GameplayScreen>();
            // Widget order is HelpingHand, SlowDown, Solution; the rows show that level 4 with two
            // losses offers no helping hand, and that a completed level removes only the skip.
            Assert.Equal(new[] { hand, slow, solution }, new[] { "HelpingHand", "SlowDown", "Solution" }.Select(w => Shown(screen, "BallPill/HelpersA/HelperButtons/" + w)));
            Assert.Equal(solution, log.Contains("see_solution_offered"));
            // One more loss is needed before the skip button can be checked.
            Assert.Equal(skip, Shown(Lose(screen), "ButtonSkip"));
        }

        [Theory]
        [InlineData(0, 2f, true)]
        [InlineData(2, 1.1f, true)]
        [InlineData(3, 0.25f, true)]
        [InlineData(4, 2f, true)]
        [InlineData(7, 0.3f, true)]
        [InlineData(10, 0.1f, true)]
        [InlineData(19, 0.25f, true)]
        [InlineData(5, 1f, false)]
        [InlineData(10, 1f, false)]
        [InlineData(19, 1f, false)]
        public void LiveBeatsAndEnemiesCollideOnBadTimingsOnly(int level, float gap, bool collides)
        {
            // Every beat of the level is tapped at the given gap, and 3.5 s let it end in a win or
            // a collision.
            Tap(Open(level), Levels.GetLevel(level).beats.Length, gap);
            Wait(3.5f);
            // A bad timing gives exactly one failure and no completion; a good one completes the
            // level with no failures.
            Assert.Equal(collides ? 1 : 0, Failed(level));
            Assert.Equal(!collides, Levels.HasCompletedLevel(level));
        }
    }
}
