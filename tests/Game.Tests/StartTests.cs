/*
 * Checks the first boot: an unread info screen is shown, and pressing it saves haveRead, opens
 * tutorial level 0 and keeps the info screen away after a restart. With the tutorial flag saved,
 * the boot opens the start screen.
 */
using Core.Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class StartTests : World
    {
        [Fact]
        public void FirstStartShowsTheInfoScreenThenOpensTheTutorialLevel()
        {
            ButtonFunc info = Find<ButtonFunc>();
            Assert.NotNull(info);
            Assert.Equal(0, PlayerPrefs.GetInt("haveRead"));

            Press(info.OnClick);

            Assert.Null(Find<ButtonFunc>());
            Assert.Equal(1, PlayerPrefs.GetInt("haveRead"));
            GameplayScreen screen = Assert.IsType<GameplayScreen>(CurrentScreen());
            Assert.Equal(0, MonoSingleton<LevelManager>.Instance.GetCurrentLevel());
            // Level index 0 is labelled as "Level 1".
            Assert.Contains(screen.GetComponentsInChildren<Text>(), t => t.text == "Level 1");

            Restart();
            Assert.Null(Find<ButtonFunc>());
        }

        [Fact]
        public void SplashOpensTheStartScreenOnceTheTutorialIsCompleted()
        {
            SaveDataManager.SetBool("tutorial_completed", true);
            Restart();

            Assert.IsType<StartScreen>(CurrentScreen());
        }
    }
}
