using System;
using UnityEngine;

namespace UI
{
    // Plays named UI animations. There are no clips, so an animation ends as soon as it starts.
    public class UIAnimator : MonoBehaviour
    {
        public string CurrentAnimation { get; private set; }

        public void PlayAnimation(string name, Action onFinished = null)
        {
            CurrentAnimation = name;
            if (onFinished != null)
            {
                onFinished();
            }
        }
    }
}
