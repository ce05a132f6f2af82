/*
 * Fills a table row with up to three item slots taken from a shared item list, and equips an item
 * when its slot is pressed. Init stores the list, the first index and the count, and GetItem uses
 * them both to draw the row and to handle presses. Init must therefore run before OnItemPressed.
 * Each slot that has an item shows its client ID, marked as equipped when it matches the item
 * currently equipped in its category.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tacticsoft;
using Core.Utils;
using Evrario.Market;
using EvrarioObjects;

// A row of up to three items; each slot is its Text's GameObject.
public class CustomiseMonoCategoryCell : TableViewCell
{
    [SerializeField] private Text m_slot1;
    [SerializeField] private Text m_slot2;
    [SerializeField] private Text m_slot3;

    private List<InventoryItem> m_items;
    private int m_firstIndex;
    private int m_count;

    public void Init(int firstIndex, int count, List<InventoryItem> items)
    {
        m_items = items;
        m_firstIndex = firstIndex;
        m_count = count;
        Text[] slots = { m_slot1, m_slot2, m_slot3 };
        for (int i = 0; i < slots.Length; i++)
        {
            InventoryItem item = GetItem(i);
            // A slot without an item is hidden by turning off its Text's GameObject.
            slots[i].gameObject.SetActive(item != null);
            if (item != null)
            {
                InventoryItemThemeManager themes = MonoSingleton<InventoryItemThemeManager>.Instance;
                InventoryItemAccessor equipped = themes.GetCurrentlyEquippeditemFromCatagory(item.category);
                slots[i].text = item.clientID + (equipped && equipped.clientID == item.clientID ? " (equipped)" : "");
            }
        }
    }

    private InventoryItem GetItem(int slot)
    {
        int index = m_firstIndex + slot;
        // A slot is empty when no list is set, when the slot is outside 0 to count-1, or when the
        // index runs past the list's end. For example, with firstIndex 6, count 2 and 7 items,
        // slot 0 gives item 6 and slot 1 gives null.
        return m_items != null && slot >= 0 && slot < m_count && index < m_items.Count ? m_items[index] : null;
    }

    // Subscribers may use every listed item (the subscription beats are listed only for them).
    public void OnItemPressed(int slot)
    {
        InventoryItem item = GetItem(slot);
        if (item == null || !(MonoSingleton<InventoryItemManager>.Instance.GetPlayerOwnsInventoryItem(item) || LooperProducts.HasSubscriptionProduct()))
        {
            return;
        }
        InventoryItemThemeManager themes = MonoSingleton<InventoryItemThemeManager>.Instance;
        // The accessor is fetched before equipping and is passed on with the equipped event.
        InventoryItemAccessor info = themes.GetItemInformation(item.clientID);
        themes.EquipItem(item, item.category);
        UIEvents.SendItemEquipped(info);
    }
}
