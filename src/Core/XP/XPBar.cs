/*
 * Animates an XP bar between unlock thresholds. OnEnable shows the saved total without animating.
 * On each Update, CheckFillStart compares the saved total with the last one seen and, on a change,
 * starts a fill from the shown value and takes the newly unlocked item from XPManager. The fill
 * lerps over FILL_TIME; Finish then snaps to the total, raises XPBarFinishedFilling and pushes the
 * reward screen when there is both an item and a reward screen. InterruptBar ends a running fill
 * without the reward screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core.Utils;
using EvrarioObjects;

namespace Core.XP
{
    // Shows progress to the next XP threshold; after GiveXP it fills over FILL_TIME, then reports and shows an unlocked item.
    public class XPBar : MonoBehaviour
    {
        private const float FILL_TIME = 1f;

        [SerializeField] private Image m_fill;
        [SerializeField] private Text m_xpText;
        [SerializeField] private GameObject m_toolTip;
        [SerializeField] private Text m_toolTipText;
        [SerializeField] private XPRewardScreen m_rewardScreen;

        private int m_xp;
        private float m_shownXP;
        private float m_fromXP;
        private float m_time;
        private bool m_filling;
        private InventoryItem m_reward;

        private void OnEnable()
        {
            // During a fill, re-enabling keeps the animation state; otherwise the bar jumps to the
            // saved total.
            if (!m_filling)
            {
                m_xp = MonoSingleton<XPManager>.Instance.GetTotalXP();
                m_shownXP = m_xp;
                Refresh();
            }
        }

        private void Update()
        {
            CheckFillStart();
            if (m_filling)
            {
                m_time += Time.deltaTime;
                // Lerp clamps t to 1, so a long frame cannot overshoot; going from 100 to 200, t =
                // 0.5 shows 150.
                m_shownXP = Mathf.Lerp(m_fromXP, m_xp, m_time / FILL_TIME);
                Refresh();
                if (m_time >= FILL_TIME)
                {
                    Finish(true);
                }
            }
        }

        private void CheckFillStart()
        {
            XPManager manager = MonoSingleton<XPManager>.Instance;
            // Any change to the saved total starts a fill, a decrease included. The unlocked item
            // is taken here, and TakeUnlockedItem gives it out only once.
            if (!m_filling && manager.GetTotalXP() != m_xp)
            {
                m_filling = true;
                m_time = 0f;
                m_fromXP = m_shownXP;
                m_xp = manager.GetTotalXP();
                m_reward = manager.TakeUnlockedItem();
            }
        }

        private void Finish(bool showReward)
        {
            m_filling = false;
            m_shownXP = m_xp;
            Refresh();
            // Without a reward screen the item is dropped and the event reports false.
            InventoryItem reward = m_rewardScreen != null ? m_reward : null;
            m_reward = null;
            // The flag tells listeners whether the reward screen follows.
            XPSystemEvents.SendXPBarFinishedFilling(showReward && reward != null);
            if (showReward && reward != null)
            {
                global::UI.Screen screen = MonoSingleton<global::UI.ScreenManager>.Instance.PushScreen(m_rewardScreen);
                screen.GetComponent<XPRewardScreen>().Config(CloseRewardScreen, reward, true, false);
            }
        }

        private void CloseRewardScreen()
        {
            MonoSingleton<global::UI.ScreenManager>.Instance.PopScreen();
        }

        // Ends a fill at once (no reward screen), then calls done.
        public void InterruptBar(Action done, bool instant)
        {
            // Starts any pending fill first, so a total change that Update has not yet seen is
            // also finished at once, and the item it takes is discarded. An inactive bar skips
            // this check.
            if (gameObject.activeInHierarchy)
            {
                CheckFillStart();
            }
            if (m_filling)
            {
                Finish(false);
            }
            if (done != null)
            {
                done();
            }
        }

        public void ShowToolTip()
        {
            XPManager manager = MonoSingleton<XPManager>.Instance;
            List<InventoryItem> locked = manager.GetLockedItems(null);
            // The first locked item has the lowest threshold, since GetLockedItems keeps
            // GetXPItems' ascending order.
            InventoryItem next = locked.Count > 0 ? locked[0] : null;
            if (m_toolTip)
            {
                m_toolTip.SetActive(next != null);
            }
            if (m_toolTipText && next != null)
            {
                m_toolTipText.text = next.clientID + ": " + manager.GetTotalXP() + "/" + next.xp + " XP";
            }
        }

        private void Refresh()
        {
            int previous = 0;
            int next = 0;
            // Items come in ascending xp order. previous ends as the highest threshold at or below
            // the shown value, and next as the first one above it. With thresholds 100 and 250 and
            // 175 shown, the fill is (175-100)/(250-100) = 0.5. Past every threshold, next stays 0
            // and the fill is 1.
            foreach (InventoryItem item in MonoSingleton<XPManager>.Instance.GetXPItems())
            {
                if (item.xp > m_shownXP)
                {
                    next = item.xp;
                    break;
                }
                previous = item.xp;
            }
            if (m_fill)
            {
                m_fill.fillAmount = next > previous ? (m_shownXP - previous) / (next - previous) : 1f;
            }
            if (m_xpText)
            {
                // Past the last threshold, only "N XP" is shown.
                m_xpText.text = (int)m_shownXP + (next > 0 ? "/" + next : "") + " XP";
            }
        }
    }
}
