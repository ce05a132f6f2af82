/*
 * Maps each value of the screen enum to a prefab path and a ScreenID by its position, and pushes
 * or pops screens through ScreenManager. ReplaceScreen pops the top screen before pushing the new
 * one.
 */
using Core.Utils;
using UI;
using UnityEngine;

// Opens the game's screens from their prefabs under Resources.
public static class LooperScreenManager
{
    public enum Screen
    {
        SPLASH_SCREEN,
        START_SCREEN,
        GAME_SCREEN,
        LEVEL_SELECT_SCREEN,
        CUSTOMIZATION_SCREEN
    }

    /// <summary>
    /// Ordered like the Screen enum, as is s_screenIDs; adding a screen needs a new entry at the
    /// same position in both arrays.
    /// </summary>
    private static readonly string[] s_prefabPaths =
    {
        "Prefabs/Screens/SplashScreen",
        "Prefabs/Screens/StartScreen",
        "Prefabs/Screens/GameplayScreen",
        "Prefabs/Screens/LevelSelectScreen",
        "Prefabs/Screens/CustomiseScreen"
    };

    private static readonly ScreenID[] s_screenIDs =
    {
        ScreenID.SPLASH_SCREEN,
        ScreenID.START_SCREEN,
        ScreenID.GAMEPLAY_SCREEN,
        ScreenID.LEVEL_SELECT_SCREEN,
        ScreenID.CUSTOMIZATION_SCREEN
    };

    // There are no screen transitions, so animate changes nothing.
    public static UI.Screen PushScreen(Screen screen, bool animate = true)
    {
        // The prefab is loaded on every push, so it must exist and must carry a UI.Screen
        // component.
        GameObject prefab = Resources.Load<GameObject>(s_prefabPaths[(int)screen]);
        return MonoSingleton<ScreenManager>.Instance.PushScreen(prefab.GetComponent<UI.Screen>(), s_screenIDs[(int)screen]);
    }

    public static UI.Screen ReplaceScreen(Screen screen, bool animate = true)
    {
        PopScreen();
        return PushScreen(screen, animate);
    }

    public static void PopScreen()
    {
        MonoSingleton<ScreenManager>.Instance.PopScreen();
    }
}
