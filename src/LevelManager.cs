/*
 * Loads the levels and their curve data from two JSON resources on first use and answers questions
 * about levels by index, leaving saved level states to BucketProgress. Completing a level unlocks
 * the next one. If the next one is special, it is marked available-locked instead and the level
 * after it is unlocked. One lost level can be allowed to play slower when resumed; this is carried
 * across runs through a saved index, while the current level lives only in memory. The class also
 * wraps the level-unlock purchase, the win and lose sounds, and the VIP track lookups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;
using Core.Audio;
using EvrarioObjects;
using Evrario.Market;
using LooperServerObject;
using LevelState = BucketProgress.LevelState;

// The shipped levels, their curves, level progress and the current level.
public class LevelManager : MonoSingleton<LevelManager>
{
    /// <summary>
    /// This value is passed to IsSpecialLevel, which decides which indices are special.
    /// </summary>
    private const int LEVELS_PER_WORLD = 10;
    private const string LEVELS_PATH = "levels";
    private const string CURVES_PATH = "LevelCurves";
    private const string VIP_TRACK_PATH = "MusicScriptableObjects/vip_";
    /// <summary>
    /// The VIP tracks are loaded as vip_1 through vip_3.
    /// </summary>
    private const int NUM_VIP_TRACKS = 3;
    private const string LEVEL_LOST = "level_lost_index";
    private const string TUTORIAL_COMPLETED = "tutorial_completed";
    private const string SFX_WIN = "INGAME_LEVEL_COMPLETE";
    private const string SFX_LOSE = "INGAME_BEATS_COLLIDE";

    /// <summary>
    /// JsonUtility cannot parse a bare array at the top level, so the list of levels sits inside
    /// this wrapper.
    /// </summary>
    [Serializable]
    private class LevelFile
    {
        public List<LooperServerObject.Level> levels;
    }

    // Curve sets are shared: each level resource names one set and has its own thumbnail.
    [Serializable]
    private class CurveSet
    {
        public string name;
        public LevelBezierInfo.BezierCurve[] bezierCurves;
    }

    [Serializable]
    private class LevelCurves
    {
        public string levelResourceID;
        public string imageUrl;
        public string curveSet;
    }

    [Serializable]
    private class CurvesFile
    {
        public CurveSet[] curveSets;
        public LevelCurves[] levels;
    }

    private List<LooperServerObject.Level> m_levels;
    private Dictionary<string, LevelBezierInfo> m_bezierInfos;
    private List<SoundLayers> m_vipTracks;
    private int m_currentLevel;
    /// <summary>
    /// A value of -1 means that no level is allowed to slow down.
    /// </summary>
    private int m_levelAllowedSlowDownOnResume = -1;

    private List<LooperServerObject.Level> Levels
    {
        get
        {
            if (m_levels == null)
            {
                LoadLevels();
            }
            return m_levels;
        }
    }

    private void LoadLevels()
    {
        // Both files are parsed together, so m_bezierInfos is always filled whenever m_levels is.
        m_levels = JsonUtility.FromJson<LevelFile>(Resources.Load<TextAsset>(LEVELS_PATH).text).levels;

        CurvesFile curves = JsonUtility.FromJson<CurvesFile>(Resources.Load<TextAsset>(CURVES_PATH).text);
        m_bezierInfos = new Dictionary<string, LevelBezierInfo>();
        foreach (LevelCurves entry in curves.levels)
        {
            // Each entry's curveSet must name an existing set. Levels that name the same set share
            // one curve array.
            CurveSet set = Array.Find(curves.curveSets, s => s.name == entry.curveSet);
            // A later entry with the same levelResourceID overwrites the earlier one.
            m_bezierInfos[entry.levelResourceID] = new LevelBezierInfo { imageUrl = entry.imageUrl, bezierCurves = set.bezierCurves };
        }
    }

    public void FetchLevels()
    {
        // Reloads both files even when they are already loaded, then notifies listeners.
        LoadLevels();
        GameEvents.SendLevelsUpdatedEvent();
    }

    public LooperServerObject.Level GetLevel(int index)
    {
        return IsLevelValid(index) ? Levels[index] : null;
    }

    public LevelBezierInfo GetLevelBezierInfo(string levelResourceID)
    {
        // Checking m_levels is enough because LoadLevels fills both fields.
        if (m_levels == null)
        {
            LoadLevels();
        }
        LevelBezierInfo info;
        return levelResourceID != null && m_bezierInfos.TryGetValue(levelResourceID, out info) ? info : null;
    }

    public int GetNumLevels()
    {
        return Levels.Count;
    }

    public int GetLevelsPerWorld()
    {
        return LEVELS_PER_WORLD;
    }

    public bool IsLevelValid(int index)
    {
        return index >= 0 && index < Levels.Count;
    }

    public bool IsLevelSpecial(int index)
    {
        return IsLevelValid(index) && Levels.IsSpecialLevel(index, LEVELS_PER_WORLD);
    }

    public bool IsLevelIndexLastStandardLevelInWorld(int index)
    {
        // With a special level at index 10, index 9 gives true and index 10 gives false. The last
        // level gives false because the index after it is invalid and so never special.
        return !IsLevelSpecial(index) && IsLevelSpecial(index + 1);
    }

    public string GetLevelIDFromIndex(int index)
    {
        LooperServerObject.Level level = GetLevel(index);
        return level != null ? level.objectID : null;
    }

    public void SetCurrentLevel(int index)
    {
        m_currentLevel = index;
    }

    public int GetCurrentLevel()
    {
        return m_currentLevel;
    }

    public LevelState GetLevelState(int index)
    {
        return BucketProgress.GetLevelState(index);
    }

    public void SetLevelOneUnlocked()
    {
        UnlockIfLocked(0);
    }

    public void CompletedLevel(int index)
    {
        BucketProgress.SetLevelState(index, LevelState.COMPLETED);
        if (index == 0)
        {
            // Completing level 0 sets the tutorial flag that GameSettingsUtils checks before it
            // allows interstitials.
            SaveDataManager.SetBool(TUTORIAL_COMPLETED, true);
        }
        if (index == m_levelAllowedSlowDownOnResume)
        {
            m_levelAllowedSlowDownOnResume = -1;
        }

        // Before a special level the next world opens and the special level waits as a bonus.
        if (IsLevelSpecial(index + 1))
        {
            // Completing 8 when 9 is special moves 9 from locked to available-locked and unlocks
            // 10.
            LooperSaveManager.SetSpecialLevelAvailableLocked(index + 1);
            SetNextLevelUnlocked(index + 1);
        }
        else
        {
            // This unlocks index + 1, but only when that index is valid and the level is still
            // locked.
            SetNextLevelUnlocked(index);
        }
    }

    // Skipping counts as done; the caller gives no XP for it.
    public void SkipLevel(int index)
    {
        CompletedLevel(index);
    }

    public void SetNextLevelUnlocked(int index)
    {
        if (IsLevelValid(index + 1))
        {
            UnlockIfLocked(index + 1);
        }
    }

    private void UnlockIfLocked(int index)
    {
        // Only locked levels change, so completed and available-locked levels keep their state on
        // replays.
        if (GetLevelState(index) == LevelState.LOCKED)
        {
            BucketProgress.SetLevelState(index, LevelState.UNLOCKED);
        }
    }

    public bool HasCompletedLevel(int index)
    {
        return GetLevelState(index) == LevelState.COMPLETED;
    }

    public bool HasCompletedLevelPreviously(int index)
    {
        return HasCompletedLevel(index);
    }

    public int GetLastLevelCompletedForCustomiseScreen()
    {
        // Scans from the end and returns the highest completed index, or -1 when no level is
        // completed.
        for (int i = Levels.Count - 1; i >= 0; i--)
        {
            if (HasCompletedLevel(i))
            {
                return i;
            }
        }
        return -1;
    }

    public void RecordLevelLostIfNotCompleted(int index)
    {
        if (!HasCompletedLevel(index))
        {
            // This overwrites any earlier saved index; a level that is already completed is never
            // recorded.
            SaveDataManager.SetInt(LEVEL_LOST, index);
        }
    }

    // At boot: a level lost and not completed in the last run is played slower this run.
    public void CalculateLevelIndexAllowedSlowDownOnResume()
    {
        int lost = SaveDataManager.GetInt(LEVEL_LOST, -1);
        // If 5 was saved and is still not completed, the result is 5; a saved -1, or a level
        // completed since, gives -1.
        m_levelAllowedSlowDownOnResume = (lost >= 0 && !HasCompletedLevel(lost)) ? lost : -1;
        // The saved index is cleared so that the slow-down applies for one run only.
        SaveDataManager.SetInt(LEVEL_LOST, -1);
    }

    public bool IsLevelIndexAllowedSlowDownOnResume(int index)
    {
        // The non-negative check stops -1 from ever matching.
        return index >= 0 && index == m_levelAllowedSlowDownOnResume;
    }

    public int GetXPForCurrentLevel()
    {
        return LooperGameSettingsManager.Instance.GetGameSettings().xpPerLevel;
    }

    public void PlayWinSFX()
    {
        AudioManager.Instance.PlayOneShot(SFX_WIN, 2);
    }

    public void PlayLoseSFX()
    {
        AudioManager.Instance.PlayOneShot(SFX_LOSE, 2);
    }

    public List<SoundLayers> GetVIPAudioVipTracks()
    {
        if (m_vipTracks == null)
        {
            // The list is built only once. Resources that are missing or not SoundLayers are
            // skipped, so it can hold fewer than three tracks.
            m_vipTracks = new List<SoundLayers>();
            for (int i = 1; i <= NUM_VIP_TRACKS; i++)
            {
                SoundLayers track = Resources.Load(VIP_TRACK_PATH + i) as SoundLayers;
                if (track != null)
                {
                    m_vipTracks.Add(track);
                }
            }
        }
        return m_vipTracks;
    }

    public void BuyAllLevels(Action<Product, ProductManager.PurchaseResult> callback)
    {
        ProductManager.Instance.BuyProduct(LooperProducts.GetUnlockAllLevelsClientID(), callback);
    }

    public bool HasPurchasedAllLevels()
    {
        return ProductManager.Instance.HasPurchasedProduct(LooperProducts.GetUnlockAllLevelsClientID());
    }
}
