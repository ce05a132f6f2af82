/*
 * Tracks total XP in save data and unlocks inventory items whose xp threshold it reaches. XP items
 * are those with a positive xp, sorted ascending; an item counts as locked while the player does
 * not own it, and Unlock grants it through a one-unit inventory transaction. GiveXP keeps the
 * first item it unlocked for the XP bar to take once, and XPSystemEvents carries the bar's finish
 * notice.
 */
using System;
using System.Collections.Generic;
using Core.Utils;
using Evrario.Market;
using EvrarioObjects;

namespace Core.XP
{
    public static class XPSystemEvents
    {
        public static event Action<bool> XPBarFinishedFilling;

        public static void SendXPBarFinishedFilling(bool goToReward)
        {
            if (XPBarFinishedFilling != null)
            {
                XPBarFinishedFilling(goToReward);
            }
        }
    }

    public class XPManager : MonoSingleton<XPManager>
    {
        private const string XP_KEY = "xp_total";
        private InventoryItem m_lastUnlocked;

        public int GetTotalXP()
        {
            return SaveDataManager.GetInt(XP_KEY, 0);
        }

        // Items won with XP, in threshold order.
        public List<InventoryItem> GetXPItems()
        {
            List<InventoryItem> items = MonoSingleton<InventoryItemManager>.Instance.GetAllItems().FindAll(i => i.xp > 0);
            // List.Sort is not stable, so items with equal thresholds may come in any order.
            items.Sort((a, b) => a.xp.CompareTo(b.xp));
            return items;
        }

        public void GiveXP(int xp)
        {
            int total = GetTotalXP() + xp;
            SaveDataManager.SetInt(XP_KEY, total);
            // Cleared on each call, so TakeUnlockedItem only ever sees the first unlock from the
            // latest call.
            m_lastUnlocked = null;
            // With a total of 300 and locked thresholds 100, 250 and 400, the first two unlock and
            // 100 is remembered.
            foreach (InventoryItem item in GetLockedItems(null))
            {
                if (item.xp <= total)
                {
                    Unlock(item);
                    if (m_lastUnlocked == null)
                    {
                        m_lastUnlocked = item;
                    }
                }
            }
        }

        // The first item the last GiveXP unlocked (once; the XP bar shows it).
        public InventoryItem TakeUnlockedItem()
        {
            InventoryItem item = m_lastUnlocked;
            m_lastUnlocked = null;
            return item;
        }

        public bool HasUnlockedAllItems()
        {
            return GetLockedItems(null).Count == 0;
        }

        public int GetNumOfItemsInRarityLeftToUnlock(string[] rarityCodes)
        {
            return GetLockedItems(rarityCodes).Count;
        }

        // Unlocks and returns the locked item of those rarities with the lowest threshold (null codes: any rarity).
        public InventoryItem GetItemBasedOnRarity(string[] rarityCodes)
        {
            List<InventoryItem> items = GetLockedItems(rarityCodes);
            if (items.Count == 0)
            {
                return null;
            }
            // The list is ascending, so this unlocks the lowest threshold; calling this getter
            // grants the item.
            Unlock(items[0]);
            return items[0];
        }

        public List<InventoryItem> GetAvailableAndUnlockedItemsForCustomisation(string category)
        {
            InventoryItemManager manager = MonoSingleton<InventoryItemManager>.Instance;
            // Owned items of the category, in GetAllItems order and unsorted.
            return manager.GetAllItems().FindAll(i => i.category == category && manager.GetPlayerOwnsInventoryItem(i));
        }

        public List<InventoryItem> GetLockedItems(string[] rarityCodes)
        {
            InventoryItemManager manager = MonoSingleton<InventoryItemManager>.Instance;
            // Null codes match any rarity; otherwise an item's rarity must equal one of the codes.
            return GetXPItems().FindAll(i => !manager.GetPlayerOwnsInventoryItem(i) && (rarityCodes == null || Array.IndexOf(rarityCodes, i.rarity) >= 0));
        }

        private void Unlock(InventoryItem item)
        {
            MonoSingleton<MutationHistoryManager>.Instance.DoInventoryTransaction(item.code, 1);
        }
    }
}
