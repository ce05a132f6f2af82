/*
 * Splash screen that plays its opening animation and, once that ends, waits briefly. It then
 * replaces itself with the start screen if the saved tutorial flag is set, or otherwise with the
 * game screen configured for level 0, which is also what a save without the flag gets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SplashScreen : UI.Screen {

	private const string ANIM_SOUNDONSPLASHSCREEN = "SoundOnSplashScreen";
	private const string ANIM_IDLE = "idle";
	private const string ANIM_SPLASHKWALEE = "SplashEllavio";
	private const float DELAY = 0.05f;

	protected override void Awake()
	{
		base.Awake();

		GetComponent<UI.UIAnimator>().PlayAnimation(ANIM_SOUNDONSPLASHSCREEN, ()=>
            {
                StartCoroutine(WaitAndContinue());
            });

		// The child named Text is destroyed right away, while the animation is still playing.
		Destroy(transform.Find("Text").gameObject);
	}

	IEnumerator WaitAndContinue()
	{
        yield return new WaitForSeconds(DELAY);
        if (Core.Utils.SaveDataManager.GetBool("tutorial_completed", false))
        {
            LooperScreenManager.ReplaceScreen(LooperScreenManager.Screen.START_SCREEN);
        }
        else
        {
            GameplayScreen gScreen = (GameplayScreen)LooperScreenManager.ReplaceScreen(LooperScreenManager.Screen.GAME_SCREEN);
            LooperServerObject.Level level = LevelManager.Instance.GetLevel(0);
            gScreen.Configure(0, level);
        }
	}
}
