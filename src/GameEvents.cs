/*
 * Acts as a static message hub: game code calls a Send method and every handler subscribed to the
 * matching static event runs right away, in subscription order, on the caller's thread. The Send
 * methods check for null first because an event with no subscribers is null, and invoking it would
 * throw.
 */
using UnityEngine;

public class GameEvents
{
    public delegate void EventDelegate();

    public delegate void EventBoolDelegate(bool param);

    /// <summary>
    /// Static events keep each subscribed handler, and the object behind it, referenced until the
    /// handler is removed, so a handler left subscribed after its object is destroyed will still be
    /// called.
    /// </summary>
    public static event EventDelegate BallsCollided;
    public static void SendBallsCollidedEvent()
    {
        if (BallsCollided != null)
        {
            // If one handler throws, later handlers are skipped and the exception reaches the
            // caller of the Send method.
            BallsCollided();
        }
    }

    public static event EventDelegate LastBallAdded;
    public static void SendLastBallAddedEvent()
    {
        if (LastBallAdded != null)
        {
            LastBallAdded();
        }
    }

    public static event EventDelegate SpecialLevelCellClosed;
    public static void SendSpecialLevelCellClosed()
    {
        if (SpecialLevelCellClosed != null)
        {
            SpecialLevelCellClosed();
        }
    }

    public static event EventDelegate BallAdded;
    public static void SendBallAddedEvent()
    {
        if (BallAdded != null)
        {
            BallAdded();
        }
    }

    public static event EventDelegate LevelCompleted;
    public static void SendLevelCompletedEvent()
    {
        if (LevelCompleted != null)
        {
            LevelCompleted();
        }
    }

    public static event EventDelegate LevelStarted;
    public static void SendLevelStartedEvent()
    {
        if (LevelStarted != null)
        {
            LevelStarted();
        }
    }

    public static event EventDelegate SlowDownActivated;
    public static void SendSlowDownActivatedEvent()
    {
        if (SlowDownActivated != null)
        {
            SlowDownActivated();
        }
    }

    public static event EventDelegate HelpingHandActivated;
    public static void SendHelpingHandActivatedEvent()
    {
        if (HelpingHandActivated != null)
        {
            HelpingHandActivated();
        }
    }

    public static event EventDelegate SolutionActivated;
    public static void SendSolutionActivatedEvent()
    {
        if (SolutionActivated != null)
        {
            SolutionActivated();
        }
    }

    public static event EventDelegate LevelsUpdated;
    public static void SendLevelsUpdatedEvent()
    {
        if (LevelsUpdated != null)
        {
            LevelsUpdated();
        }
    }

    /// <summary>
    /// The only event with an argument; its bool is passed to handlers unchanged.
    /// </summary>
    public static event EventBoolDelegate LevelLoading;
    public static void SendLevelLoadingEvent(bool loading)
    {
        if (LevelLoading != null)
        {
            LevelLoading(loading);
        }
    }
}
