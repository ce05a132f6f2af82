/*
 * Walks a new player through a list of tutorial step objects shown one at a time over the gameplay
 * screen. Start shows the first step only on level 0 while the saved tutorial_completed flag is
 * false, and otherwise hides the whole object; OnClick then hides the current step, shows the next
 * one and hides itself after the last.
 */
using UnityEngine;
using UnityEngine.UI;
using Core.Utils;


public class FTUE : BaseBehaviour 
{
    [SerializeField] private GameplayScreen m_gameplayScreen;
    [SerializeField] private GameObject[] m_tutorials;
    [SerializeField] private Text m_tutorialTextNumBeats;
    [SerializeField] private Text m_tutorialTextAddRemainingBalls;

    private int m_tutorialNum = 0;

    protected override void Start()
    {
        base.Start();
        int level = MonoSingleton<LevelManager>.Instance.GetCurrentLevel();
        if (level == 0 && !SaveDataManager.GetBool("tutorial_completed", false))
        {
            m_tutorials[0].SetActive(true);
            MonoSingleton<MenuObserver>.Instance.SetCurrentScreen(ScreenID.START_SCREEN);
        }
        else
        {
            gameObject.SetActive(false);
        }

        // Runs even when the tutorial was just hidden above; with 4 beats the two texts are filled
        // with 4 and 3.
        LooperServerObject.Level currentLevel = MonoSingleton<LevelManager>.Instance.GetLevel(level);
        if (currentLevel.beats != null)
        {
            m_tutorialTextNumBeats.text = string.Format(Core.Localisation.TextManager.Get("FTUE.Tut2"), currentLevel.beats.Length);
            m_tutorialTextAddRemainingBalls.text = string.Format(Core.Localisation.TextManager.Get("FTUE.Tut3"), currentLevel.beats.Length - 1);
        }

    }

    public void OnClick()
    {
        switch (m_tutorialNum)
        {
            // Step 1 swallows the tap; every other step also forwards it to the gameplay screen.
            case 1:
                break;
            default:
                m_gameplayScreen.OnScreenPressed();
                break;
        }
        
        m_tutorials[m_tutorialNum].SetActive(false);
        m_tutorialNum++;

        if (m_tutorialNum < m_tutorials.Length)
        {
            m_tutorials[m_tutorialNum].SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
