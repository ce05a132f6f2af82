/*
 * Tests the level select screen end to end. Each test sets stored progress or purchases, then
 * opens the screen from the start screen through Open. It then presses handlers, waits, and reads
 * the cells, texts and table scroll that result. The helpers find a live cell by the private level
 * index it holds, read its number text, and describe a row as its world title or its level
 * numbers. Progress set before Open is what the screen shows, and Restart is used to check that a
 * change persists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core.Utils;
using Evrario.Market;
using Tacticsoft;
using UI.Popups;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = BucketProgress.LevelState;

namespace Game.Tests
{
    /// <summary>
    /// The tests drive the game through the inherited World members (Levels, Press, Wait, Find,
    /// Restart, CurrentScreen). The rows they expect come in fives per world: a title, three rows
    /// of three levels and a row holding the world's special level.
    /// </summary>
    public class LevelSelectTests : World
    {

        // Levels 0..lastCompleted won (the tutorial among them), a new start, then Play on the start screen.
        LevelSelectScreenLooper Open(int lastCompleted = 0, params string[] owned)
        {
            // The loop is inclusive, so the default lastCompleted of 0 still marks level 0
            // completed.
            for (int i = 0; i <= lastCompleted; i++)
            {
                Levels.CompletedLevel(i);
            }
            Restart();
            // The null-conditional call lets Open go on whether or not a subscription screen is up
            // after the restart.
            Find<LooperFullScreenSubscription>()?.OnClosePressed();
            foreach (string id in owned)
            {
                // Purchases are marked after the restart and before Play, so the level select
                // screen is built with them.
                ProductManager.Instance.SetPurchasedForTest(id);
            }
            Press(Find<StartScreen>().OnPlayPressed);
            Wait(0.5f);
            // Assert.IsType fails the test unless level select is the current screen half a second
            // after Play, and returns it already cast.
            return Assert.IsType<LevelSelectScreenLooper>(CurrentScreen());
        }

        static TableView Table(LevelSelectScreenLooper screen) => screen.transform.Find("TableView").GetComponent<TableView>();

        static int LevelOf(LevelSelectCellBase cell) =>
            (int)typeof(LevelSelectCellBase).GetField("m_level", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cell);

        /// <summary>
        /// First throws when no live cell holds that level, so a test can only reach cells in rows
        /// the table has built.
        /// </summary>
        static T Cell<T>(int level) where T : LevelSelectCellBase => UnityEngine.Object.FindObjectsOfType<T>().First(c => LevelOf(c) == level);

        static string Number(LevelSelectCellBase cell) => cell.transform.Find("Text").GetComponent<Text>().text;

        /// <summary>
        /// Find returns null for a path that is not there, so a wrong path fails with a null
        /// reference rather than reading as false.
        /// </summary>
        static bool Active(Component c, string path) => c.transform.Find(path).gameObject.activeSelf;

        // What a row shows: its world title, or the numbers of its cells (* marks the special cell).
        static string Describe(LevelMetaCell cell)
        {
            if (Active(cell, "Title"))
            {
                return cell.transform.Find("Title/Text").GetComponent<Text>().text;
            }
            // Cells are listed in child order and shown one-based: a row holding levels 0, 1 and 2
            // reads 1 2 3, and the special cell of level 9 reads *10.
            return string.Join(" ", cell.GetComponentsInChildren<LevelSelectCellBase>().Select(c => (c is SpecialLevelCell ? "*" : "") + (LevelOf(c) + 1)));
        }

        [Fact]
        public void PlayOpensLevelSelectAtTheFirstWorld()
        {
            LevelSelectScreenLooper screen = Open();
            TableView table = Table(screen);

            Assert.Equal(0f, table.scroll);
            Assert.Equal("World 1", Describe((LevelMetaCell)table.GetCellAtIndex(0)));
            Assert.Equal("1 2 3", Describe((LevelMetaCell)table.GetCellAtIndex(1)));
            Assert.Equal("*10", Describe((LevelMetaCell)table.GetCellAtIndex(4)));
            Assert.Equal("1", Number(Cell<LevelSelectNormalCell>(0)));
            // Level index 2 is past the next playable level, so its number is expected inside a
            // size tag; StartsWith allows more text after it.
            Assert.StartsWith("<size=700>3</size>", Number(Cell<LevelSelectNormalCell>(2)));
            Assert.False(Active(screen, "ButtonGroup/AllLevelsParent/ButtonAllLevels"));
            Assert.False(Active(screen, "ButtonGroup/NoAdsParent/ButtonRemoveAds"));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void PressingAPlayableCellOpensThatLevel(int level)
        {
            // With only level 0 completed, levels 0 and 1 must both open straight into gameplay,
            // titled with the one-based number.
            Open();
            LevelSelectNormalCell cell = Cell<LevelSelectNormalCell>(level);
            Assert.Equal((level + 1).ToString(), Number(cell));

            Press(cell.OnPressed);

            GameplayScreen game = Assert.IsType<GameplayScreen>(CurrentScreen());
            Assert.Equal(level, Levels.GetCurrentLevel());
            Assert.Contains(game.GetComponentsInChildren<Text>(), t => t.text == "Level " + (level + 1));
        }

        [Fact]
        public void LockedCellUnlocksByVideoAndStaysUnlocked()
        {
            Open();
            LevelSelectNormalCell cell = Cell<LevelSelectNormalCell>(2);

            // Pressing locked level 2 is expected to unlock it in place. The screen stays, the
            // number loses its size tag, and the state survives Restart.
            Press(cell.OnPressed);

            Assert.IsType<LevelSelectScreenLooper>(CurrentScreen());
            Assert.Equal(State.UNLOCKED, Levels.GetLevelState(2));
            Assert.Equal("3", Number(cell));
            Restart();
            Assert.Equal(State.UNLOCKED, Levels.GetLevelState(2));
        }

        [Fact]
        public void WinningTheLastStandardLevelLeadsToTheSpecialLevel()
        {
            // Completing levels 0 to 7 leaves level 8, the last normal level of world 1, as the
            // next one to play.
            LevelSelectScreenLooper screen = Open(7);
            int closed = 0;
            // The counter proves the closed event fires exactly once across both popup rounds
            // below.
            GameEvents.SpecialLevelCellClosed += () => closed++;
            TableView table = Table(screen);
            Press(Cell<LevelSelectNormalCell>(8).OnPressed);
            GameplayScreen game = Assert.IsType<GameplayScreen>(CurrentScreen());
            // Three taps a second apart, then four more seconds, must be enough for level 8 to end
            // in a win.
            for (int i = 0; i < 3; i++)
            {
                Press(game.OnScreenPressed);
                Wait(1f);
            }
            Wait(4f);
            Assert.Equal(State.COMPLETED, Levels.GetLevelState(8));
            // Winning level 8 makes special level 9 available but still locked, and opens level
            // 10, the first of world 2.
            Assert.Equal(State.AVAILABLE_LOCKED, Levels.GetLevelState(9));
            Assert.Equal(State.UNLOCKED, Levels.GetLevelState(10));

            Press(() => game.Win_OnHomePressed(false));
            Wait(2f);
            Assert.Same(screen, CurrentScreen());
            // Returning home must reuse the same screen, leave the table 50 units above the
            // special row (row 4) and show the hand on it.
            Assert.Equal(table.GetScrollForIndex(4, true) - 50f, table.scroll);
            LevelMetaCell row = (LevelMetaCell)table.GetCellAtIndex(4);
            Assert.True(Active(row, "SpecialLevelHand/Hand"));

            Press(Cell<SpecialLevelCell>(9).OnPressed);
            Assert.False(Active(row, "SpecialLevelHand/Hand"));
            Press(Find<SpecialLevelPopUp>().OnClosedPressed);
            Wait(2f);
            Assert.Equal(1, closed);
            Assert.Null(Find<SpecialLevelPopUp>());
            // Closing the popup the first time removes it and moves on to row 5, the title row of
            // world 2.
            Assert.Equal(table.GetScrollForIndex(5, true) - 50f, table.scroll);

            // Only the first time: the hand and the scroll to the next world.
            screen.SpecialLevelUnlock(9);
            Wait(2f);
            Assert.False(Active(row, "SpecialLevelHand/Hand"));
            Press(Cell<SpecialLevelCell>(9).OnPressed);
            Press(Find<SpecialLevelPopUp>().OnClosedPressed);
            Wait(2f);
            // This time the table rests 50 above row 4 instead of moving on to row 5.
            Assert.Equal(table.GetScrollForIndex(4, true) - 50f, table.scroll);

            Press(Cell<SpecialLevelCell>(9).OnPressed);
            // The unlock button starts level 9 at once and marks it UNLOCKED.
            Press(Find<SpecialLevelPopUp>().OnUnlockLevelPressed);
            Assert.IsType<GameplayScreen>(CurrentScreen());
            Assert.Equal(9, Levels.GetCurrentLevel());
            Assert.Equal(State.UNLOCKED, Levels.GetLevelState(9));
        }

        [Fact]
        public void UnlockAllIsRefusedOrNeedsTheNetworkAndBackReturnsToStart()
        {
            // Completing levels 0 to 8 leaves special level 9 AVAILABLE_LOCKED.
            LevelSelectScreenLooper screen = Open(8);

            Press(Cell<SpecialLevelCell>(9).OnPressed);
            Press(Find<SpecialLevelPopUp>().OnUnlockAllLevelsPressed);
            // With the network reachable, neither unlock-all press buys anything or leaves a popup
            // open, and later levels stay locked.
            Press(screen.OnAllLevelsPressed);
            Assert.False(Levels.HasPurchasedAllLevels());
            Assert.Equal(State.AVAILABLE_LOCKED, Levels.GetLevelState(9));
            Assert.Equal(State.LOCKED, Levels.GetLevelState(11));
            Assert.Empty(PopupBase.GetOpenPopups());

            // Without a network, each unlock-all press must open exactly one PopupNoConnection;
            // Assert.Single fails on none or several.
            Application.internetReachability = NetworkReachability.NotReachable;
            Press(screen.OnAllLevelsPressed);
            Press(Assert.IsType<PopupNoConnection>(Assert.Single(PopupBase.GetOpenPopups())).OnOKPressed);
            Press(Cell<SpecialLevelCell>(9).OnPressed);
            Press(Find<SpecialLevelPopUp>().OnUnlockAllLevelsPressed);
            Wait(0.1f);
            Assert.IsType<PopupNoConnection>(Assert.Single(PopupBase.GetOpenPopups()));

            // The simulated Escape counts as pressed only during the next frame, so the wait lets
            // the back action reach the start screen.
            Input.SimulateKeyDown(KeyCode.Escape);
            Wait(0.5f);
            Assert.IsType<StartScreen>(CurrentScreen());
        }

        [Fact]
        public void ClosingTheSpecialPopupAfterPlayingOnStillScrollsToTheNextWorld()
        {
            // Levels 10 to 16 are completed while special level 9 is not.
            for (int i = 10; i <= 16; i++)
            {
                Levels.CompletedLevel(i);
            }
            TableView table = Table(Open(8));
            // Resetting the scroll makes the later move to row 5 come from closing the popup,
            // since with level 16 completed the table may already open in world 2.
            table.scroll = 0f;
            Wait(0.1f);
            Press(Cell<SpecialLevelCell>(9).OnPressed);
            Press(Find<SpecialLevelPopUp>().OnClosedPressed);
            Wait(2f);
            Assert.Equal(table.GetScrollForIndex(5, true) - 50f, table.scroll);
        }

        [Fact]
        public void AnUnlockedSpecialCellShowsItsWorldNumber()
        {
            BucketProgress.SetLevelState(9, State.UNLOCKED);
            Open();
            // An unlocked special cell shows its world number, 1, not its level number, 10.
            Assert.Equal("1", Number(Cell<SpecialLevelCell>(9)));
        }

        [Theory]
        [InlineData(0, 0)]
        [InlineData(8, 0)]
        [InlineData(9, 5)]
        [InlineData(12, 5)]
        public void OpensAtTheWorldOfTheHighestCompletedLevel(int lastCompleted, int row)
        {
            TableView table = Table(Open(lastCompleted));

            // Row 0 must read exactly 0, and other rows use the table's own scroll for that row.
            // For lastCompleted 12 the row is 5 and the title is World 2, as 5 / 5 + 1 = 2.
            Assert.Equal(row == 0 ? 0f : table.GetScrollForIndex(row, true), table.scroll);
            Assert.Equal("World " + (row / 5 + 1), Describe((LevelMetaCell)table.GetCellAtIndex(row)));
        }

        [Theory]
        [InlineData(State.LOCKED, State.UNLOCKED, false, false)]
        [InlineData(State.AVAILABLE_LOCKED, State.AVAILABLE_LOCKED, true, false)]
        [InlineData(State.UNLOCKED, State.UNLOCKED, false, true)]
        public void SpecialCellPressFollowsItsState(State before, State after, bool popup, bool plays)
        {
            // LOCKED turns UNLOCKED with no popup and no play. AVAILABLE_LOCKED opens the popup
            // and stays as it is. UNLOCKED starts level 9.
            BucketProgress.SetLevelState(9, before);
            Open();

            Press(Cell<SpecialLevelCell>(9).OnPressed);

            Assert.Equal(after, Levels.GetLevelState(9));
            Assert.Equal(popup, Find<SpecialLevelPopUp>() != null);
            Assert.Equal(plays, CurrentScreen() is GameplayScreen && Levels.GetCurrentLevel() == 9);
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public void AllLevelsButtonFollowsPurchases(bool subscribed, bool allLevels)
        {
            List<string> owned = new List<string>();
            if (subscribed)
            {
                owned.Add(LooperProducts.GetSubscriptionMonthlyProductID());
            }
            if (allLevels)
            {
                owned.Add(LooperProducts.GetUnlockAllLevelsClientID());
            }
            LevelSelectScreenLooper screen = Open(0, owned.ToArray());

            // The all-levels button shows only for a subscriber who does not own all levels; the
            // remove-ads button stays hidden in every case.
            Assert.Equal(subscribed && !allLevels, Active(screen, "ButtonGroup/AllLevelsParent/ButtonAllLevels"));
            Assert.False(Active(screen, "ButtonGroup/NoAdsParent/ButtonRemoveAds"));
            // Only the first line is compared because the locked text may go on past a line break;
            // owning all levels leaves level 3 without the tag.
            Assert.Equal(allLevels ? "3" : "<size=700>3</size>", Number(Cell<LevelSelectNormalCell>(2)).Split('\n')[0]);
        }

        [Theory]
        [InlineData(0, 65f, "World 1")]
        [InlineData(1, 450f, "1 2 3")]
        [InlineData(3, 450f, "7 8 9")]
        [InlineData(4, 570f, "*10")]
        [InlineData(5, 65f, "World 2")]
        [InlineData(6, 450f, "11 12 13")]
        [InlineData(9, 570f, "*20")]
        public void RowsFollowThePagingRules(int row, float height, string shown)
        {
            LevelSelectScreenLooper screen = Open();
            TableView table = Table(screen);
            // Ten rows cover two worlds of five rows each.
            Assert.Equal(10, screen.GetNumberOfCellsForTableView(table));
            // Heights are 65 for a world title, 450 for a row of three levels and 570 for the
            // special row.
            Assert.Equal(height, screen.GetSizeForIndexInTableView(table, row));

            table.scroll = table.GetScrollForIndex(row, true);
            // The wait gives the table a frame to build the cell for the new scroll before it is
            // read.
            Wait(0.1f);

            Assert.Equal(shown, Describe((LevelMetaCell)table.GetCellAtIndex(row)));
        }

        [Fact]
        public void TableKeepsCellsOfVisibleRowsOnlyAndReusesThem()
        {
            TableView table = Table(Open());
            HashSet<TableViewCell> made = new HashSet<TableViewCell>();
            int afterFirstPass = 0;
            for (int pass = 0; pass < 2; pass++)
            {
                for (int row = 0; row < 10; row++)
                {
                    table.scroll = table.GetScrollForIndex(row, true);
                    for (int r = 0; r < 10; r++)
                    {
                        float top = table.GetScrollForIndex(r, true);
                        // The 1500 added here and in the check below is the view height the test
                        // assumes. A row must have a cell exactly when its span overlaps scroll to
                        // scroll + 1500.
                        float bottom = table.GetScrollForIndex(r, false) + 1500f;
                        TableViewCell cell = table.GetCellAtIndex(r);
                        Assert.Equal(top < table.scroll + 1500f && bottom > table.scroll, cell != null);
                        if (cell != null)
                        {
                            made.Add(cell);
                        }
                    }
                }
                // Only the first pass's count is kept, so the last assertion proves the second
                // pass built no new cell.
                afterFirstPass = pass == 0 ? made.Count : afterFirstPass;
            }

            // Fewer than ten distinct cells across all rows shows that cells are reused rather
            // than made one per row.
            Assert.True(made.Count < 10);
            Assert.Equal(afterFirstPass, made.Count);
            // The loop ends scrolled to row 9, so row 0 must have given up its cell. The number of
            // LevelMetaCell objects found must match the rows now holding a cell.
            Assert.Null(table.GetCellAtIndex(0));
            Assert.Equal(Enumerable.Range(0, 10).Count(r => table.GetCellAtIndex(r) != null), UnityEngine.Object.FindObjectsOfType<LevelMetaCell>().Length);
        }
    }
}
