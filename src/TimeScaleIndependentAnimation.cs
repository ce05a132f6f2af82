using System;
using UnityEngine;

// Plays named animations whatever the time scale. There are no clips, so an animation ends as soon as it starts.
public class TimeScaleIndependentAnimation : MonoBehaviour
{
    public string CurrentAnimation { get; private set; }

    public void Play(string name, Action onFinished = null)
    {
        CurrentAnimation = name;
        if (onFinished != null)
        {
            onFinished();
        }
    }
}
