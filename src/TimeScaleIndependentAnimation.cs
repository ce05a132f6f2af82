using System;
using UnityEngine;

// Plays named animations whatever the time scale. There are no clips, so an animation ends as soon as it starts.
public class TimeScaleIndependentAnimation : MonoBehaviour
{
    public void Play(string name, Action onFinished = null)
    {
        if (onFinished != null)
        {
            onFinished();
        }
    }
}
