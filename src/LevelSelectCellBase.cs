/*
 * Base class for a level-select cell. Configure stores the world and level, writes a rich-text
 * label and asks LevelManager for the saved state. SetState then sends that state to one of three
 * empty virtual hooks that subclasses fill in. OnEnable calls SetState again, so the look is
 * reapplied each time the cell is enabled, and OnPressed is left to subclasses.
 */
using UnityEngine;
using UnityEngine.UI;
using Core.Audio;
using Core.Utils;

public class LevelSelectCellBase : Core.Utils.RequestBaseBehaviour
{
    public enum CellState
    {
        LOCKED,
        UNLOCKED,
        COMPLETE,
        NUM
    }

    [SerializeField]
    protected Text m_levelNumber;
    [SerializeField]
    protected UI.UIAnimator m_anim;

    protected BucketProgress.LevelState m_levelState;
    protected int m_level;
    protected int m_worldIndex;
    protected int m_levelIndex;
    protected bool m_hasUnlockedAllLevels;

    public virtual void Configure(int worldIndex, int levelNumber, bool hasUnlockedAllLevels)
    {
        m_level = levelNumber;
        m_worldIndex = worldIndex;
        m_levelNumber.text = m_level.ToString();
        m_levelNumber.text = "<size=700>" + (m_level + 1) + "</size>" + "\n<color=yellow>看视频可提前解锁</color>";
        m_levelState = Core.Utils.MonoSingleton<LevelManager>.Instance.GetLevelState(levelNumber);
        // A level that is already COMPLETED keeps that state even when all levels are unlocked, so
        // it still gets the complete look; every other state is shown as UNLOCKED.
        if (m_levelState != BucketProgress.LevelState.COMPLETED && hasUnlockedAllLevels)
        {
            m_levelState = BucketProgress.LevelState.UNLOCKED;
        }
        SetState();
    }

    /// <summary>
    /// Only UNLOCKED and COMPLETED have their own hook; every other LevelState value falls through
    /// to SetLocked.
    /// </summary>
    protected virtual void SetState()
    {
        if (m_levelState == BucketProgress.LevelState.UNLOCKED)
        {
            SetUnlocked();
        }
        else if (m_levelState == BucketProgress.LevelState.COMPLETED)
        {
            SetComplete();
        }
        else
        {
            SetLocked();
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        SetState();
    }


    public virtual void OnPressed()
    {
    }

    protected virtual void SetLocked()
    {
    }

    protected virtual void SetUnlocked()
    {

    }

    protected virtual void SetComplete()
    {

    }
}
