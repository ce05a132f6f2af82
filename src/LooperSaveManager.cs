/*
 * Static helpers over save data. They step a saved speed value up or down within fixed bounds, and
 * they set the states of special levels in BucketProgress.
 */
using UnityEngine;
using Core.Utils;

// Saved game progress beyond the plain level states: dynamic difficulty and special levels.
public class LooperSaveManager : MonoSingleton<LooperSaveManager>
{
    private const string DYNAMIC_DIFFICULTY = "dynamic_difficulty";
    private const float DIFFICULTY_STEP = 0.05f;
    private const float DIFFICULTY_MIN = 0.75f;
    private const float DIFFICULTY_MAX = 1.25f;

    public static void IncreaseDynamicDifficulty()
    {
        StepDynamicDifficulty(DIFFICULTY_STEP);
    }

    public static void DecreaseDynamicDifficulty()
    {
        StepDynamicDifficulty(-DIFFICULTY_STEP);
    }

    private static void StepDynamicDifficulty(float step)
    {
        LooperServerObject.LooperGameSettings.DynamicDifficulty settings = LooperGameSettingsManager.Instance.GetGameSettings().dynamicDifficulty;
        // Nothing is saved while dynamic difficulty is missing or inactive in the settings.
        if (settings == null || !settings.active)
        {
            return;
        }

        // The first step starts from the startSpeed in the settings, because no value has been
        // saved yet.
        float speed = SaveDataManager.GetFloat(DYNAMIC_DIFFICULTY, settings.startSpeed) + step;
        // The value is clamped to 0.75 to 1.25 and then rounded to two decimals, which stops
        // repeated 0.05 steps from building up float error. For example, 1.25 + 0.05 clamps back
        // to 1.25, and 0.8 - 0.05 gives 0.75.
        speed = Mathf.Round(Mathf.Clamp(speed, DIFFICULTY_MIN, DIFFICULTY_MAX) * 100f) / 100f;
        SaveDataManager.SetFloat(DYNAMIC_DIFFICULTY, speed);
    }

    public static void SetSpecialLevelComplete(int index)
    {
        BucketProgress.SetLevelState(index, BucketProgress.LevelState.COMPLETED);
    }

    // Only raises a locked level, so a replay of the level before it does not lock it again.
    public static void SetSpecialLevelAvailableLocked(int index)
    {
        if (BucketProgress.GetLevelState(index) == BucketProgress.LevelState.LOCKED)
        {
            BucketProgress.SetLevelState(index, BucketProgress.LevelState.AVAILABLE_LOCKED);
        }
    }

    public static void SetSpecialLevelAvailableUnLocked(int index)
    {
        // Unlike the available-locked setter, this sets the level to unlocked whatever its current
        // state, including completed.
        BucketProgress.SetLevelState(index, BucketProgress.LevelState.UNLOCKED);
    }
}
