using UnityEngine;
using Core.Utils;
using Core.XP;

// Customise button on level select: its hint plays until the player, owning a new item, opens the customise screen.
public class CustomiseButton : MonoBehaviour
{
    [SerializeField] private GameObject m_hint;

    private void OnEnable()
    {
        if (m_hint)
        {
            m_hint.SetActive(FTUEIsPlaying());
        }
    }

    public bool FTUEIsPlaying()
    {
        return !SaveDataManager.GetBool("has_seen_ftue", false) && MonoSingleton<XPManager>.Instance.GetAvailableAndUnlockedItemsForCustomisation("beat").Count > 1;
    }
}
