/*
 * Xunit tests that drive the game World through XP gain, beat unlocking, reward screens, the
 * customise screen and re-equipping after products are fetched. Returning and Win put the game in
 * a known state: saved flags and XP are set before Restart, then a level is played until it
 * completes. The singleton shorthands read Instance on every use, so they follow whatever instance
 * exists after a Restart. Assertions compare ownership, the equipped beat's clientID and the
 * visible texts of screens and table cells.
 */
using System;
using System.IO;
using System.Linq;
using Core.Utils;
using Core.XP;
using Evrario.Market;
using EvrarioObjects;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class XPTests : World
    {
        static readonly string[] PRIZE_RARITIES = { "rare", "legendary" };
        /// <summary>
        /// Expression-bodied, so each use fetches MonoSingleton Instance anew rather than caching
        /// it.
        /// </summary>
        static XPManager XP => MonoSingleton<XPManager>.Instance;
        static InventoryItemManager Items => MonoSingleton<InventoryItemManager>.Instance;
        static InventoryItemThemeManager Themes => MonoSingleton<InventoryItemThemeManager>.Instance;
        /// <summary>
        /// Looks the item up by code first, then asks whether the player owns that item.
        /// </summary>
        static bool Owns(string code) => Items.GetPlayerOwnsInventoryItem(Items.GetInventoryItem(code));
        /// <summary>
        /// Gives the clientID of the item equipped in the "beat" category; the misspelt method
        /// names are called as they stand.
        /// </summary>
        static string Equipped() => Themes.GetCurrentlyEquippeditemFromCatagory("beat").clientID;

        // A returning player (info screen read, tutorial done) with that much XP, on the start screen.
        void Returning(int xp)
        {
            // Order matters: flags and XP are saved before Restart so the rebuilt start screen
            // reads them.
            Press(Find<ButtonFunc>().OnClick);
            SaveDataManager.SetBool("tutorial_completed", true);
            XP.GiveXP(xp);
            Restart();
            // Subscription popups that are open after the restart are closed, leaving the start
            // screen on top.
            foreach (PopUpSubscription popup in PopupBase.GetOpenPopups().OfType<PopUpSubscription>())
            {
                Press(popup.OnClosePressed);
            }
        }

        // Opens the level as a level cell does and places its beats a second apart; returns once the countdown has won it.
        GameplayScreen Win(int level, bool special = false)
        {
            GameplayScreen screen = (GameplayScreen)LooperScreenManager.PushScreen(LooperScreenManager.Screen.GAME_SCREEN);
            // The same level data and special flag feed Configure, as a level cell would.
            screen.Configure(level, MonoSingleton<LevelManager>.Instance.GetLevel(level), special);
            bool won = false;
            // The flag lets the frame loop below stop early once LevelCompleted fires.
            GameEvents.LevelCompleted += () => won = true;
            Wait(1f);
            // One press per beat, each followed by a one-second wait, so a level with N beats
            // takes N presses and about N seconds.
            for (int i = 0; i < MonoSingleton<LevelManager>.Instance.GetLevel(level).beats.Length; i++)
            {
                Press(screen.OnScreenPressed);
                Wait(1f);
            }
            // At most 300 frames of 1/60 s, about five simulated seconds for the countdown to win.
            for (int i = 0; i < 300 && !won; i++)
            {
                PlayerLoop.Frame(1f / 60f);
            }
            Assert.True(won);
            // Two more 60 Hz frames pass before the screen is handed back.
            Wait(2f / 60f);
            return screen;
        }

        /// <summary>
        /// Only texts active in the hierarchy are kept, so hidden labels don't affect the
        /// comparisons.
        /// </summary>
        static string[] Texts(Component c) => c.GetComponentsInChildren<Text>().Where(t => t.gameObject.activeInHierarchy).Select(t => t.text).ToArray();
        /// <summary>
        /// Casts the table cell at that row on the current screen; any other cell type makes the
        /// cast throw.
        /// </summary>
        static CustomiseMonoCategoryCell Cell(int row) => (CustomiseMonoCategoryCell)CurrentScreen().GetComponentInChildren<TableView>().GetCellAtIndex(row);

        [Fact]
        public void FirstStartEquipsAndOwnsTheDefaultBeat()
        {
            Assert.True(Themes.DoesCatagoryExist("beat"));
            Assert.Equal("beat_default", Equipped());
            Assert.True(Owns("beat_default"));
        }

        [Fact]
        public void FirstClearGivesXPAndTheUnlockedBeatsRewardScreenHoldsTheAutoNext()
        {
            Returning(60);
            GameplayScreen screen = Win(0);
            Assert.Equal(60 + MonoSingleton<LevelManager>.Instance.GetXPForCurrentLevel(), XP.GetTotalXP());
            Assert.True(Owns("beat_1"));

            // The reward screen replaces the gameplay screen about 1.1 s after the win.
            Wait(1.1f);
            XPRewardScreen reward = Assert.IsType<XPRewardScreen>(CurrentScreen());
            Assert.Contains("beat_1", Texts(reward));
            // Five more seconds pass with the reward still on top, so auto-next does not run while
            // it is open.
            Wait(5f);
            Assert.Same(reward, CurrentScreen());

            bool closed = false;
            UIEvents.XPRewardClosed += () => closed = true;
            Press(reward.OnClosePressed);
            Assert.True(closed);
            Assert.Same(screen, CurrentScreen());
            Assert.Contains("110/200 XP", Texts(screen));
            // Auto-next to level 1 only follows once the reward screen is closed.
            Wait(4.2f);
            Assert.Equal(1, Assert.IsType<GameplayScreen>(CurrentScreen()).GetLevelNumber());
        }

        [Fact]
        public void CuttingTheUnlockingBarShortStillAutoNexts()
        {
            Returning(60);
            GameplayScreen screen = Win(0);
            // Leaving for customise and coming back cuts the unlock bar short, yet ownership and
            // auto-next still hold.
            Press(screen.OnCustomisePressed);
            Press(Assert.IsType<MonoCategoryCustomiseScreen>(CurrentScreen()).OnBackButtonPressed);
            Assert.True(Owns("beat_1"));
            Wait(4.2f);
            Assert.Equal(1, Assert.IsType<GameplayScreen>(CurrentScreen()).GetLevelNumber());
        }

        /// <summary>
        /// Cases: a replay of level 0, special level 9, and 800 XP, where the threshold theory
        /// below shows all five beats unlocked.
        /// </summary>
        [Theory]
        [InlineData(0, false, true, 0)]
        [InlineData(9, true, false, 0)]
        [InlineData(0, false, false, 800)]
        public void NoXPForAReplayASpecialLevelOrWhenAllBeatsAreUnlocked(int level, bool special, bool replay, int xp)
        {
            Returning(xp);
            if (replay)
            {
                // The first clear happens inside the press, then Home returns so the level can be
                // replayed.
                Press(() => Win(level).Win_OnHomePressed(false));
                // The baseline is taken after the first clear, so only the replay's XP is
                // compared.
                xp = XP.GetTotalXP();
            }
            Win(level, special);
            Wait(1.1f);
            Assert.Equal(xp, XP.GetTotalXP());
        }

        [Fact]
        public void SpecialLevelFirstClearGivesALockedPrizeRarityBeatAfterTheDelay()
        {
            Returning(400);
            float delay = LooperGameSettingsManager.Instance.GetGameSettings().specialLevelPrizeGiveAwayDelay;
            GameplayScreen screen = Win(9, true);
            Press(() => screen.Win_OnHomePressed(false));
            Press(() => screen.Win_OnNextLevelPressed());
            // At delay minus 0.2 s the gameplay screen is still shown and nothing is granted; 0.3
            // s later, at delay plus 0.1 s, the prize has arrived.
            Wait(delay - 0.2f);
            Assert.Same(screen, CurrentScreen());
            // With 400 XP, beats 1 to 3 are owned, so beat_4 is the first locked rare or legendary
            // beat.
            Assert.False(Owns("beat_4"));

            Wait(0.3f);
            XPRewardScreen reward = Assert.IsType<XPRewardScreen>(CurrentScreen());
            Assert.True(Owns("beat_4"));
            Assert.Contains("beat_4", Texts(reward));
            // The total stays at 400 because the special level gives the prize but no XP.
            Assert.Equal(400, XP.GetTotalXP());
        }

        [Fact]
        public void CustomiseListsOwnedBeatsDefaultFirstAndTheEquippedOneMakesTheNextBalls()
        {
            Returning(400);
            Press(Find<StartScreen>().OnCustomisePressed);
            MonoCategoryCustomiseScreen customise = Assert.IsType<MonoCategoryCustomiseScreen>(CurrentScreen());
            // At 400 XP the owned beats are default plus beat_1 to beat_3; with three per row
            // here, the default comes first and beat_3 goes to row 1.
            Assert.Equal(new[] { "beat_default (equipped)", "beat_1", "beat_2" }, Texts(Cell(0)));
            Assert.Equal(new[] { "beat_3" }, Texts(Cell(1)));

            Press(() => Cell(1).OnItemPressed(0));
            Assert.Equal("beat_3", Equipped());
            Assert.Equal(new[] { "beat_3 (equipped)" }, Texts(Cell(1)));
            // The analytics name is matched with the spelling the game logs.
            Assert.Contains("Analytics: costmetics_changed", Output(() => Press(customise.OnBackButtonPressed)));
            Assert.IsType<StartScreen>(CurrentScreen());

            // After Restart the equipped beat persists, and the level's balls are clones named
            // after the beat.
            Restart();
            Assert.Equal("beat_3", Equipped());
            Win(0);
            Ball[] balls = UnityEngine.Object.FindObjectsOfType<Ball>();
            Assert.NotEmpty(balls);
            Assert.All(balls, b => Assert.Equal("beat_3(Clone)", b.name));
        }

        [Theory]
        [InlineData("start")]
        [InlineData("win")]
        [InlineData("select")]
        public void CustomiseOpensFromEachEntryAndBackUnchangedSendsNothing(string from)
        {
            Returning(0);
            // The screen below customise is kept to check that Back returns to it.
            UI.Screen below = CurrentScreen();
            if (from == "start")
            {
                Press(((StartScreen)below).OnCustomisePressed);
            }
            else if (from == "win")
            {
                below = Win(0);
                Press(((GameplayScreen)below).OnCustomisePressed);
            }
            else
            {
                Press(((StartScreen)below).OnPlayPressed);
                below = Assert.IsType<LevelSelectScreenLooper>(CurrentScreen());
                Press(((LevelSelectScreenLooper)below).OnCostumizationPressed);
            }
            MonoCategoryCustomiseScreen customise = Assert.IsType<MonoCategoryCustomiseScreen>(CurrentScreen());
            // With 0 XP only the default beat is listed.
            Assert.Equal(new[] { "beat_default (equipped)" }, Texts(Cell(0)));
            Assert.DoesNotContain("costmetics_changed", Output(() => Press(customise.OnBackButtonPressed)));
            Assert.Same(below, CurrentScreen());
        }

        [Fact]
        public void SubscribersSeeAndEquipTheVIPBeats()
        {
            Returning(100);
            // The monthly subscription adds the VIP beats, listed from vip_beat_3 down before
            // beat_1.
            MonoSingleton<ProductManager>.Instance.SetPurchasedForTest(LooperProducts.GetSubscriptionMonthlyProductID());
            Press(Find<StartScreen>().OnCustomisePressed);
            Assert.Equal(new[] { "beat_default (equipped)", "vip_beat_3", "vip_beat_2" }, Texts(Cell(0)));
            Assert.Equal(new[] { "vip_beat_1", "beat_1" }, Texts(Cell(1)));

            Press(() => Cell(0).OnItemPressed(1));
            Assert.Equal("vip_beat_3", Equipped());
        }

        [Theory]
        [InlineData(99, 0)]
        [InlineData(100, 1)]
        [InlineData(349, 2)]
        [InlineData(350, 3)]
        [InlineData(799, 4)]
        [InlineData(800, 5)]
        public void BeatsUnlockInOrderAsTheXPTotalPassesEachThreshold(int xp, int unlocked)
        {
            // XP arrives in two halves, e.g. 349 as 174 + 175, so a threshold crossed over two
            // calls still unlocks.
            XP.GiveXP(xp / 2);
            XP.GiveXP(xp - xp / 2);
            for (int i = 0; i < 5; i++)
            {
                // From the data: beat_1 unlocks at 100, beat_3 at 350 and beat_5 at 800.
                Assert.Equal(i < unlocked, Owns("beat_" + (i + 1)));
            }
            Assert.Equal(unlocked == 5, XP.HasUnlockedAllItems());
            // XP never unlocks VIP beats.
            Assert.False(Owns("vip_beat_1"));
        }

        [Theory]
        [InlineData(0, "rare,legendary", 3, "beat_3")]
        [InlineData(350, "rare,legendary", 2, "beat_4")]
        [InlineData(800, "rare,legendary", 0, null)]
        [InlineData(100, "common", 1, "beat_2")]
        public void RarityPrizesCountAndGiveOnlyLockedXPBeats(int xp, string codes, int left, string prize)
        {
            string[] rarities = codes.Split(',');
            XP.GiveXP(xp);
            // The count covers locked XP beats of the given rarities; e.g. 0 XP leaves three rare
            // or legendary beats, and beat_3 is picked first.
            Assert.Equal(left, XP.GetNumOfItemsInRarityLeftToUnlock(rarities));
            InventoryItem item = XP.GetItemBasedOnRarity(rarities);
            // A null prize means nothing was left to give; at 100 XP beat_1 is owned, so the
            // common prize is beat_2.
            Assert.Equal(prize, item?.clientID);
            Assert.True(prize == null || Owns(prize));
            // Granting removes one from the count, which does not go below zero.
            Assert.Equal(Math.Max(0, left - 1), XP.GetNumOfItemsInRarityLeftToUnlock(rarities));
        }

        [Theory]
        [InlineData("beat_1", true, false, "beat_1")]
        [InlineData("beat_1", false, false, "beat_default")]
        [InlineData("vip_beat_1", false, false, "beat_default")]
        [InlineData("vip_beat_1", false, true, "vip_beat_1")]
        public void ProductsFetchedReEquipsTheDefaultWhenTheEquippedBeatIsNotOwned(string beat, bool owned, bool subscribed, string expected)
        {
            if (owned)
            {
                // Ownership comes from an inventory transaction of one unit.
                MonoSingleton<MutationHistoryManager>.Instance.DoInventoryTransaction(beat, 1);
            }
            if (subscribed)
            {
                MonoSingleton<ProductManager>.Instance.SetPurchasedForTest(LooperProducts.GetSubscriptionMonthlyProductID());
            }
            // The beat is equipped whether owned or not; the products-fetched event then falls
            // back to beat_default unless it is owned, or is a VIP beat with a subscription.
            Themes.EquipItem(Items.GetInventoryItem(beat), "beat");
            Core.Events.MarketEvents.SendProductsFetched();
            Assert.Equal(expected, Equipped());
        }
    }
}
