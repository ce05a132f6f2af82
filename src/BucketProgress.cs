/*
 * Reads and writes a level's state as an int in SaveDataManager, under "level_state" plus the
 * level index; a level never saved reads as LOCKED.
 */
using Core.Utils;

// A level's progress state, saved under "level_state" + level index.
public static class BucketProgress
{
    /// <summary>
    /// States are stored as their int positions, so reordering these members changes how saved
    /// states read back.
    /// </summary>
    public enum LevelState
    {
        LOCKED,
        UNLOCKED,
        COMPLETED,
        AVAILABLE_LOCKED
    }

    private const string LEVEL_STATE = "level_state";

    public static LevelState GetLevelState(int index)
    {
        return (LevelState)SaveDataManager.GetInt(LEVEL_STATE, index.ToString(), (int)LevelState.LOCKED);
    }

    public static void SetLevelState(int index, LevelState state)
    {
        SaveDataManager.SetInt(LEVEL_STATE, index.ToString(), (int)state);
    }
}
