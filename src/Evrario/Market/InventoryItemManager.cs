/*
 * Loads the item catalogue from the items text resource on first use and keeps it for lookups by
 * code or by client ID. Ownership comes from MutationHistoryManager, which keeps a saved count for
 * each item code and changes it by adding amounts.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;
using EvrarioObjects;

namespace Evrario.Market
{
    public class InventoryItemManager : MonoSingleton<InventoryItemManager>
    {
        public class ItemList
        {
            public List<InventoryItem> items;
        }

        private List<InventoryItem> m_items;

        public List<InventoryItem> GetAllItems()
        {
            if (m_items == null)
            {
                // The catalogue is parsed only once, and later calls return this same list.
                m_items = JsonUtility.FromJson<ItemList>(Resources.Load<TextAsset>("items").text).items;
            }
            return m_items;
        }

        public InventoryItem GetInventoryItem(string code)
        {
            // Find returns the first item with a matching code, or null when there is none.
            return GetAllItems().Find(i => i.code == code);
        }

        public InventoryItem GetInventoryItemWithClientID(string clientID)
        {
            return GetAllItems().Find(i => i.clientID == clientID);
        }

        public bool GetPlayerOwnsInventoryItem(InventoryItem item)
        {
            // An item counts as owned only when its saved count is above zero; a null item is
            // never owned.
            return item != null && MonoSingleton<MutationHistoryManager>.Instance.GetItemCount(item.code) > 0;
        }
    }

    // Owned item counts, kept in save data under "inventory" + code.
    public class MutationHistoryManager : MonoSingleton<MutationHistoryManager>
    {
        private const string INVENTORY_KEY = "inventory";

        public void DoInventoryTransaction(string code, int amount)
        {
            // The amount may be negative. The new count is the stored count plus the amount, so 2
            // plus -1 stores 1; nothing keeps the count at or above zero.
            SaveDataManager.SetInt(INVENTORY_KEY, code, GetItemCount(code) + amount);
        }

        public int GetItemCount(string code)
        {
            return SaveDataManager.GetInt(INVENTORY_KEY, code, 0);
        }
    }
}
