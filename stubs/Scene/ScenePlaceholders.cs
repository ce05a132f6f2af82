// Stand-in for the engine-made boot scene and prefabs: blank placeholders (no art) with the components, named children and references the scripts use.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using BansheeGz.BGSpline.Components;
using BansheeGz.BGSpline.Curve;
using Core.XP;
using Tacticsoft;
using UI.Popups;
using UnityEngine;
using UnityEngine.UI;

public static class ScenePlaceholders
{
    private const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    private static readonly List<GameObject> s_prefabs = new List<GameObject>();
    private static Sprite s_sprite;

    public static void LoadBootScene()
    {
        s_prefabs.Clear();
        s_sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
        RegisterPrefabs();
        foreach (GameObject prefab in s_prefabs)
        {
            foreach (MonoBehaviour mb in prefab.GetComponentsInChildren<MonoBehaviour>(true))
            {
                Fill(mb, 0);
            }
        }

        GameObject camera = new GameObject("Main Camera");
        camera.AddComponent<Camera>();
        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080f, 1920f);
        Size(canvas, 1080f, 1920f);

        // Built inactive and then enabled, as a loading scene: Awake (bootstrap, then analytics) sees its wiring.
        GameObject boot = new GameObject("Bootstrap");
        boot.SetActive(false);
        Set(boot.AddComponent<LooperBootstrap>(), "m_camera", camera.GetComponent<Camera>());
        boot.AddComponent<Analytics>();
        boot.SetActive(true);
    }

    // ---- prefabs loaded by path or held in fields

    private static void RegisterPrefabs()
    {
        foreach (string name in new[] { "loop_1", "loop_2", "loop_3", "loop_4", "vip_1", "vip_2", "vip_3" })
        {
            Resources.Register("MusicScriptableObjects/" + name, Music(name));
        }
        // Silent placeholders for the sound effects the scripts ask AudioManager to play.
        foreach (string name in new[] { "AUDIO_SFX_CONFIRM", "AUDIO_SFX_POPUP_APPEARS", "AUDIO_SFX_PRESSED_START", "HELPING_HAND_REMOVES", "INGAME_BEATS_COLLIDE", "INGAME_COUNTDOWN_BEEP", "INGAME_LEVEL_COMPLETE", "INGAME_SPAWN_BEAT", "MENU_BACK", "MENU_SELECT", "MENU_START", "MENU_TOGGLE_OFF", "MENU_TOGGLE_ON" })
        {
            Resources.Register("Audio/" + name, AudioClip.Create(name, 0.5f));
        }
        using (JsonDocument items = JsonDocument.Parse(Resources.Load<TextAsset>("items").text))
        {
            foreach (JsonElement item in items.RootElement.GetProperty("items").EnumerateArray())
            {
                if (item.GetProperty("category").GetString() == "beat")
                {
                    string id = item.GetProperty("clientID").GetString();
                    Resources.Register("Beats/" + id, Beat(id).gameObject);
                }
            }
        }

        GameObject ins = Prefab("CanvasINS");
        Label(ins, "Text", "Info: please read before playing. [OnClick ButtonFunc]");
        Resources.Register("ins/CanvasINS", ins);

        GameObject splash = ScreenPrefab("SplashScreen", typeof(SplashScreen), typeof(UI.UIAnimator));
        Child(splash, "Text", typeof(Text));

        XPRewardScreen reward = ScreenPrefab("XPRewardScreen", typeof(XPRewardScreen)).GetComponent<XPRewardScreen>();
        ButtonChild(reward.gameObject, "ButtonClose", "OnClosePressed");

        GameObject start = ScreenPrefab("StartScreen", typeof(StartScreen));
        ButtonChild(start, "ButtonGroup/ButtonVIP", null);
        Set(start, "m_noAdsButton", ButtonChild(start, "ButtonGroup/ButtonRemoveAds", "OnRemoveAdsPressed"));
        Set(start, "m_allLevelsButton", ButtonChild(start, "ButtonGroup/ButtonAllLevels", "OnAllLevelsPressed"));
        Set(start, "m_allLevelsButtonVIP", ButtonChild(start, "ButtonGroup/ButtonAllLevelsVIP", "OnAllLevelsPressed"));
        ButtonChild(start, "ButtonGroup/ButtonPlay", "OnPlayPressed");
        ButtonChild(start, "ButtonGroup/ButtonCustomise", "OnCustomisePressed");
        ButtonChild(start, "ButtonGroup/ButtonSettings", "OnSettingsPressed");

        BuildGameplayScreen(reward);
        BuildLevelSelectScreen(reward);

        GameObject customise = ScreenPrefab("CustomiseScreen", typeof(MonoCategoryCustomiseScreen));
        ButtonChild(customise, "ButtonBack", "OnBackButtonPressed");
        Set(customise, "m_XPBarGO", Bar(customise, reward));
        Set(customise, "m_category", MonoCategoryCustomiseScreen.CATEGORY_BEAT);
        TableView table = Table(customise);
        Set(customise, "m_tableView", table);
        Set(customise, "m_tableRect", table.transform);
        GameObject cell = Prefab("CustomiseMonoCategoryCell", typeof(CustomiseMonoCategoryCell));
        Size(cell, 1080f, 400f);
        Set(customise, "m_cellPrefab", cell.GetComponent<CustomiseMonoCategoryCell>());

        GameObject failed = Popup(LevelFailedPopUp.PREFAB_NAME, typeof(LevelFailedPopUp));
        ButtonChild(failed, "ButtonRetry", "OnRetryPressed");
        ButtonChild(failed, "ButtonHome", "OnHomePressed");
        Set(failed, "m_skipbutton", ButtonChild(failed, "ButtonSkip", "PressedSkipButton"));

        GameObject special = Popup(SpecialLevelPopUp.PREFAB_NAME, typeof(SpecialLevelPopUp));
        Child(special, "Layout/VIPParent (1)");
        ButtonChild(special, "Layout/ButtonUnlock", "OnUnlockLevelPressed");
        Set(special, "m_unlockAllPrice", Label(ButtonChild(special, "Layout/ButtonUnlockAll", "OnUnlockAllLevelsPressed"), "Price", ""));
        ButtonChild(special, "ButtonClose", "OnClosedPressed");

        GameObject settings = Popup(SettingsPopUp.PREFAB_NAME, typeof(SettingsPopUp));
        Child(settings, "GameObject/ButtonSocialGroup");
        Set(settings, "m_audioAnimator", ButtonChild(settings, "ButtonSound", "OnSoundPress").AddComponent<Animator>());
        Set(settings, "m_hapticAnimator", ButtonChild(settings, "ButtonHaptic", "OnHapticPressed").AddComponent<Animator>());
        GameObject restore = ButtonChild(settings, "ButtonRestore", "OnRestorePurchases");
        Set(settings, "m_restorePurchasesButton", restore);
        Set(settings, "m_restoreText", Label(restore, "Info", ""));
        ButtonChild(settings, "ButtonQuit", "OnQuitPressed");

        ButtonChild(Popup("Prefabs/PopUps/PopUpNoConnection", typeof(PopupNoConnection)), "ButtonOK", "OnOKPressed");

        GameObject sub = Popup(LooperSubscriptionManager.POPUP_PATH, typeof(LooperPopUpSubscription));
        GameObject month = ButtonChild(sub, "ButtonMonth", "OnSubscribeMonthPressed");
        Set(sub, "m_subMonthButton", month);
        Set(sub, "m_subMonthButtonTextSubsLength", Label(month, "Length", ""));
        Set(sub, "m_subMonthButtonTextSubsCost", Label(month, "Cost", ""));
        ButtonChild(sub, "ButtonWeek", "OnSubsWeeklyPressed");
        ButtonChild(sub, "ButtonClose", "OnCloseButtonPressed");

        GameObject full = Popup(LooperSubscriptionManager.FULL_SCREEN_PATH, typeof(LooperFullScreenSubscription));
        ButtonChild(full, "ButtonMonth", "OnSubscribeMonthPressed");
        ButtonChild(full, "ButtonWeek", "OnSubsWeeklyPressed");
        ButtonChild(full, "ButtonClose", "OnClosePressed");
    }

    private static void BuildGameplayScreen(XPRewardScreen reward)
    {
        GameObject screen = ScreenPrefab("GameplayScreen", typeof(GameplayScreen));
        Set(screen, "m_prefabLevel", LevelPrefab());
        Set(screen, "m_rewardScreen", reward);
        Set(screen, "m_loadingSpinnerModel", Prefab("LoadingSpinner", typeof(LoadingSpinnerWidget)).GetComponent<LoadingSpinnerWidget>());
        Set(screen, "m_XPBarGO", Bar(screen, reward));
        ButtonChild(screen, "ButtonScreen", "OnScreenPressed");
        Set(screen, "m_pauseButton", ButtonChild(screen, "ButtonPause", "OnPausePressed"));

        GameObject pill = Child(screen, "BallPill");
        Set(screen, "m_ballPillUI", pill);
        BallWidget[] balls = new BallWidget[8];
        for (int i = 0; i < balls.Length; i++)
        {
            balls[i] = Child(pill, "Ball" + i, typeof(BallWidget)).GetComponent<BallWidget>();
        }
        Set(screen, "m_ballSpawns", balls);

        GameObject pack = Child(pill, "HelpersA/HelperButtons");
        Set(screen, "m_helperButtonsContainerA", pack.transform.parent);
        Set(screen, "m_helperButtonsPack", pack.transform);
        Label(Child(pack, "HelpingHand", typeof(HelpingHandWidget)), "Text", "[OnPressed HelpingHandWidget]");
        Label(Child(pack, "SlowDown", typeof(SlowDownWidget)), "Text", "[OnPressed SlowDownWidget]");
        Label(Child(pack, "Solution", typeof(SolutionWidget)), "Text", "[OnPressed SolutionWidget]");

        GameObject pause = Child(screen, "Pause");
        pause.SetActive(false);
        Set(screen, "m_pauseUI", pause);
        ButtonChild(pause, "ButtonContinue", "OnContinuePressed");
        ButtonChild(pause, "ButtonRestart", "Pause_OnRestartPressed");
        ButtonChild(pause, "ButtonHome", "Pause_OnHomePressed");
        Set(screen, "m_audioToggleAnimator", ButtonChild(pause, "ButtonAudio", "ToggleAudio").AddComponent<TimeScaleIndependentAnimation>());
        Set(screen, "m_hapticToggleAnimator", ButtonChild(pause, "ButtonHaptic", "OnHapticPressed").AddComponent<TimeScaleIndependentAnimation>());

        GameObject complete = Child(screen, "LevelComplete", typeof(LevelCompleteScreen));
        complete.SetActive(false);
        Set(screen, "m_levelCompleteUI", complete);
        GameObject next = ButtonChild(complete, "Buttons/ButtonNextLevel", "Win_OnNextLevelPressed");
        Set(screen, "m_nextLevelUI", next);
        Set(screen, "m_fillMaskNextLevelImage", Child(next, "FillMask", typeof(Image)).GetComponent<Image>());
        Set(screen, "m_fillMaskHomeImage", Child(ButtonChild(complete, "Buttons/ButtonHome", "Win_OnHomePressed"), "FillMask", typeof(Image)).GetComponent<Image>());
        ButtonChild(complete, "Buttons/ButtonRestart", "Win_OnRestartPressed");
        Set(complete.GetComponent<LevelCompleteScreen>(), "m_customiseButton", ButtonChild(complete, "ButtonCustomise", "OnCustomisePressed"));
        // The VIP button (no handler in the scripts) is hidden until LevelCompleteScreen shows it.
        GameObject vip = ButtonChild(complete, "ButtonVIP", null);
        Label(vip, "Text", "VIP");
        vip.SetActive(false);
        Set(complete.GetComponent<LevelCompleteScreen>(), "m_VIPButton", vip);
        Set(screen, "m_doubleXPButton", ButtonChild(complete, "ButtonDoubleXP", "OnPressed DoubleXPButton").AddComponent<DoubleXPButton>());
        Set(screen, "m_crossPromoAmbientContainerGameOverWin", Child(complete, "CrossPromo").transform);

        FTUE ftue = Child(screen, "FTUE", typeof(FTUE)).GetComponent<FTUE>();
        GameObject[] steps = new GameObject[4];
        for (int i = 0; i < steps.Length; i++)
        {
            steps[i] = Child(ftue.gameObject, "Step" + i);
            Label(steps[i], "Hint", "[OnClick FTUE]");
            steps[i].SetActive(false);
        }
        Set(ftue, "m_gameplayScreen", screen.GetComponent<GameplayScreen>());
        Set(ftue, "m_tutorials", steps);
        Set(ftue, "m_tutorialTextNumBeats", Child(steps[1], "Text", typeof(Text)).GetComponent<Text>());
        Set(ftue, "m_tutorialTextAddRemainingBalls", Child(steps[2], "Text", typeof(Text)).GetComponent<Text>());
    }

    private static GameObject LevelPrefab()
    {
        GameObject level = Prefab("Level", typeof(Level));
        GameObject track = Prefab("Track", typeof(Track), typeof(BGCurve), typeof(BGCcMath));
        Set(track, "m_prefabEvilBall", Beat("EvilBall"));
        Set(level, "m_prefabTrack", track);
        Set(level, "m_prefabRenderedImage", Prefab("RenderedTrackImage", typeof(RenderedTrackImageBase), typeof(SpriteRenderer)).GetComponent<RenderedTrackImageBase>());
        Set(level, "m_prefabRenderedImageSimplified", Prefab("RenderedTrackImageSimplified", typeof(RenderedTrackImageBase), typeof(SpriteRenderer)).GetComponent<RenderedTrackImageBase>());
        GameObject spawn = Prefab("SpawnPoint", typeof(SpawnPoint), typeof(UI.UIAnimator));
        SpriteChild(spawn, "Marker");
        Set(spawn, "m_animator", spawn.GetComponent<UI.UIAnimator>());
        Set(spawn, "m_arrow", SpriteChild(spawn, "Arrow"));
        Set(level, "m_prefabSpawnPoint", spawn);
        Set(level, "m_trackContainer", Child(level, "Tracks").transform);
        Set(level, "m_spawnPointContainer", Child(level, "SpawnPoints").transform);
        Set(level, "m_ballContainer", Child(level, "Balls").transform);
        Set(level, "m_defaultSoundLayers", Resources.Load<SoundLayers>("MusicScriptableObjects/loop_1"));
        return level;
    }

    private static void BuildLevelSelectScreen(XPRewardScreen reward)
    {
        GameObject screen = ScreenPrefab("LevelSelectScreen", typeof(LevelSelectScreenLooper));
        Set(screen, "m_XPBarGO", Bar(screen, reward));
        ButtonChild(screen, "ButtonGroup/VIPParent/ButtonVIP", null);
        Set(screen, "m_noAdsButton", ButtonChild(screen, "ButtonGroup/NoAdsParent/ButtonRemoveAds", "OnRemoveAdsPressed"));
        GameObject all = ButtonChild(screen, "ButtonGroup/AllLevelsParent/ButtonAllLevels", "OnAllLevelsPressed");
        Set(screen, "m_allLevelsButton", all);
        Set(screen, "m_allLevelsButtonParent", all.transform.parent.gameObject);
        Set(screen, "m_customiseButton", ButtonChild(screen, "ButtonGroup/ButtonCustomise", "OnCostumizationPressed").AddComponent<CustomiseButton>());
        Set(screen, "m_tableView", Table(screen));
        LevelBlockConfig config = ScriptableObject.CreateInstance<LevelBlockConfig>();
        config.LevelsPerRow = 3;
        config.RowsPerBlock = 4;
        Set(screen, "m_cellConfig", config);
        Set(screen, "m_lerpToSpecialLevelAnimCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));

        GameObject meta = Prefab("LevelMetaCell", typeof(LevelMetaCell));
        Size(meta, 1080f, 450f);
        GameObject title = Child(meta, "Title");
        Set(meta, "m_titleParent", title);
        Set(meta, "m_titleText", Child(title, "Text", typeof(Text)).GetComponent<Text>());
        Set(meta, "m_container", Child(meta, "Container").transform);
        Set(meta, "m_specialLevelHand", Hand(meta, "SpecialLevelHand"));
        Set(meta, "m_levelHand", Hand(meta, "LevelHand"));
        Set(meta, "m_cellModel", LevelCell("LevelSelectNormalCell", typeof(LevelSelectNormalCell), 300f, 400f));
        GameObject specialCell = LevelCell("SpecialLevelCell", typeof(SpecialLevelCell), 1000f, 520f).gameObject;
        Set(meta, "m_specialLevelCell", specialCell.GetComponent<SpecialLevelCell>());
        GameObject prize = Child(specialCell, "Prize");
        Set(specialCell, "m_specialPrizeGO", prize);
        Set(specialCell, "m_specialPrizeText", Child(prize, "Text", typeof(Text)).GetComponent<Text>());
        Set(screen, "m_cellPrefab", meta.GetComponent<LevelMetaCell>());
    }

    private static LevelSelectCellBase LevelCell(string name, Type type, float width, float height)
    {
        GameObject cell = Prefab(name, type, typeof(UI.UIAnimator));
        Size(cell, width, height);
        Component c = cell.GetComponent(type);
        Set(c, "m_anim", cell.GetComponent<UI.UIAnimator>());
        Set(c, "m_levelNumber", Child(cell, "Text", typeof(Text)).GetComponent<Text>());
        Set(c, "m_rawLevelImage", Child(cell, "Image", typeof(RawImage)).GetComponent<RawImage>());
        Set(c, "m_idealSize", Size(Child(cell, "IdealSize"), 300f, 300f));
        return (LevelSelectCellBase)c;
    }

    private static LevelHand Hand(GameObject parent, string name)
    {
        LevelHand hand = Child(parent, name, typeof(LevelHand)).GetComponent<LevelHand>();
        GameObject visual = Child(hand.gameObject, "Hand");
        visual.SetActive(false);
        Set(hand, "m_visualHand", visual);
        return hand;
    }

    private static XPBar Bar(GameObject screen, XPRewardScreen reward)
    {
        XPBar bar = Child(screen, "XPBar", typeof(XPBar)).GetComponent<XPBar>();
        Set(bar, "m_rewardScreen", reward);
        return bar;
    }

    private static TableView Table(GameObject screen)
    {
        GameObject table = Child(screen, "TableView", typeof(TableView));
        Size(table, 1080f, 1500f);
        return table.GetComponent<TableView>();
    }

    private static SoundLayers Music(string name)
    {
        SoundLayers music = ScriptableObject.CreateInstance<SoundLayers>();
        music.name = name;
        music.soundLayers = new AudioClip[6];
        for (int i = 0; i < music.soundLayers.Length; i++)
        {
            music.soundLayers[i] = AudioClip.Create(name + "_" + i, 8f);
        }
        music.soundLayerProgression = new string[0];
        return music;
    }

    private static Ball Beat(string name)
    {
        GameObject beat = Prefab(name, typeof(Ball), typeof(CircleCollider2D));
        beat.GetComponent<CircleCollider2D>().radius = 0.5f;
        SpriteChild(beat, "Sprite");
        return beat.GetComponent<Ball>();
    }

    // ---- building blocks

    private static GameObject Prefab(string name, params Type[] types)
    {
        GameObject go = new GameObject(name);
        go.isPrefabAsset = true;
        foreach (Type t in types)
        {
            go.AddComponent(t);
        }
        s_prefabs.Add(go);
        return go;
    }

    private static GameObject ScreenPrefab(string name, params Type[] types)
    {
        GameObject go = Prefab(name, types);
        Size(go, 1080f, 1920f);
        Resources.Register("Prefabs/Screens/" + name, go);
        return go;
    }

    private static GameObject Popup(string path, Type type)
    {
        GameObject go = Prefab(path.Substring(path.LastIndexOf('/') + 1), type);
        Size(go, 1080f, 1920f);
        Resources.Register(path, go);
        return go;
    }

    // The child at path ("a/b"), made when missing, with the given components.
    private static GameObject Child(GameObject parent, string path, params Type[] types)
    {
        Transform t = parent.transform;
        foreach (string part in path.Split('/'))
        {
            Transform c = t.Find(part);
            if (c == null)
            {
                c = new GameObject(part).transform;
                c.SetParent(t, false);
            }
            t = c;
        }
        foreach (Type type in types)
        {
            t.gameObject.AddComponent(type);
        }
        return t.gameObject;
    }

    private static Text Label(GameObject parent, string path, string text)
    {
        Text label = Child(parent, path, typeof(Text)).GetComponent<Text>();
        label.text = text;
        return label;
    }

    // A button whose label names its handler, as the host's press command calls it.
    private static GameObject ButtonChild(GameObject parent, string path, string handler)
    {
        GameObject button = Child(parent, path, typeof(UnityEngine.UI.Button));
        Label(button, "Text", handler == null ? "" : "[" + handler + "]");
        return button;
    }

    private static GameObject SpriteChild(GameObject parent, string name)
    {
        GameObject go = Child(parent, name, typeof(SpriteRenderer));
        go.GetComponent<SpriteRenderer>().sprite = s_sprite;
        return go;
    }

    private static RectTransform Size(GameObject go, float width, float height)
    {
        RectTransform rect = (RectTransform)go.transform;
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    private static void Set(object target, string field, object value)
    {
        if (target is GameObject go)
        {
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                if (Field(mb.GetType(), field) != null)
                {
                    target = mb;
                    break;
                }
            }
        }
        FieldInfo f = Field(target.GetType(), field);
        if (f == null)
        {
            throw new MissingFieldException(target.GetType().Name, field);
        }
        f.SetValue(target, value);
    }

    private static FieldInfo Field(Type type, string name)
    {
        for (; type != null; type = type.BaseType)
        {
            FieldInfo f = type.GetField(name, FIELDS);
            if (f != null)
            {
                return f;
            }
        }
        return null;
    }

    // Fills the null serialized fields left after the explicit wiring with blank children, as placeholders.
    private static void Fill(MonoBehaviour mb, int depth)
    {
        for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            if (t.Namespace != null && t.Namespace.StartsWith("UnityEngine"))
            {
                return;
            }
            foreach (FieldInfo f in t.GetFields(FIELDS))
            {
                // Prefab and model fields are references to other assets, never blank children.
                string lower = f.Name.ToLowerInvariant();
                if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || lower.Contains("prefab") || lower.Contains("model"))
                {
                    continue;
                }
                object v = f.GetValue(mb);
                if (v is UnityEngine.Object o ? !o : v == null)
                {
                    // A reference left unassigned gets a new blank child here; in a Unity scene
                    // such a field stays null.
                    object made = Make(mb.gameObject, f.FieldType, f.Name.StartsWith("m_") ? f.Name.Substring(2) : f.Name, depth);
                    if (made != null)
                    {
                        f.SetValue(mb, made);
                    }
                }
            }
        }
    }

    private static object Make(GameObject owner, Type type, string name, int depth)
    {
        if (type.IsArray)
        {
            return Array.CreateInstance(type.GetElementType(), 0);
        }
        if (type == typeof(GameObject))
        {
            return Child(owner, name);
        }
        if (typeof(Transform).IsAssignableFrom(type))
        {
            return Child(owner, name).transform;
        }
        if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && depth < 3 && !typeof(UI.Screen).IsAssignableFrom(type) && !typeof(Core.Utils.PopupBase).IsAssignableFrom(type))
        {
            Component c = Child(owner, name, type).GetComponent(type);
            if (c is MonoBehaviour mb)
            {
                Fill(mb, depth + 1);
            }
            return c;
        }
        return null;
    }
}
