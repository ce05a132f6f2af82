/*
 * A screen whose XP bar can be hidden or shown; a missing bar is ignored.
 */
using UnityEngine;
using Core.XP;

public class XPBarScreen : UI.Screen
{
    [SerializeField] protected XPBar m_XPBarGO;

    public void HideXPBar(bool hide)
    {
        if (m_XPBarGO)
        {
            m_XPBarGO.gameObject.SetActive(!hide);
        }
    }
}
