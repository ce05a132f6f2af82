/*
 * Two small UI pieces of the XP reward flow: a reward screen that shows a won item's client ID,
 * and a button that offers double XP. Each one stores the callback passed to Config and runs it
 * when pressed. Config must therefore run before the press, or the press does nothing beyond
 * sending the close event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Core.Localisation;
using Core.Utils;
using EvrarioObjects;

namespace Core.XP
{
    public class XPRewardScreen : global::UI.Screen
    {
        [SerializeField] private Text m_itemText;
        private Action m_close;

        // A special level prize without a chosen item (no item of the prize rarities left) gives the next locked item.
        public void Config(Action close, InventoryItem item, bool fromXPBar, bool specialLevelPrize)
        {
            m_close = close;
            if (item == null && specialLevelPrize)
            {
                // The null rarity asks XPManager to choose without a rarity filter; if it still
                // returns null, the text is left empty.
                item = MonoSingleton<XPManager>.Instance.GetItemBasedOnRarity(null);
            }
            if (m_itemText)
            {
                m_itemText.text = item != null ? item.clientID : "";
            }
        }

        public void OnClosePressed()
        {
            // The closed event is sent first, and it is sent even when no callback was stored.
            UIEvents.SendXPRewardClosed();
            if (m_close != null)
            {
                m_close();
            }
        }
    }

    public class DoubleXPButton : MonoBehaviour
    {
        [SerializeField] private Text m_xpText;
        private Action m_pressed;

        public void Config(int xp, Action pressed)
        {
            m_pressed = pressed;
            if (m_xpText)
            {
                // The button shows twice the XP it was given inside the localised format; for
                // example, xp 20 shows 40.
                m_xpText.text = string.Format(TextManager.Get("Generic.AddXP"), xp * 2);
            }
        }

        public void OnPressed()
        {
            if (m_pressed != null)
            {
                m_pressed();
            }
        }
    }
}
