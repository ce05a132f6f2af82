/*
 * Builds a ScriptableObject accessor for each item on demand, caches it by client ID, and saves
 * which item is equipped in each category. Beat-category items get a BeatAccessor that carries the
 * prefab loaded from Beats/ followed by the client ID. The equipped item is stored as a position
 * in the catalogue list, so it relies on the list keeping the same order between saving and
 * loading.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;
using Evrario.Market;
using EvrarioObjects;

public class InventoryItemAccessor : ScriptableObject
{
    public string clientID;
    public string category;
    public bool isDefault;
}

public class BeatAccessor : InventoryItemAccessor
{
    public GameObject beat;
}

public class InventoryItemThemeManager : MonoSingleton<InventoryItemThemeManager>
{
    private const string EQUIPPED_KEY = "equipped_item";
    private const string BEAT_CATEGORY = "beat";
    private readonly Dictionary<string, InventoryItemAccessor> m_accessors = new Dictionary<string, InventoryItemAccessor>();

    public InventoryItemAccessor GetItemInformation(string clientID)
    {
        InventoryItemAccessor info;
        if (clientID == null)
        {
            return null;
        }
        // The Unity truth test also rejects cached accessors that have been destroyed; those are
        // rebuilt and replaced below.
        if (m_accessors.TryGetValue(clientID, out info) && info)
        {
            return info;
        }
        InventoryItem item = MonoSingleton<InventoryItemManager>.Instance.GetInventoryItemWithClientID(clientID);
        if (item == null)
        {
            return null;
        }
        if (item.category == BEAT_CATEGORY)
        {
            BeatAccessor beat = ScriptableObject.CreateInstance<BeatAccessor>();
            // Resources.Load returns null when no prefab exists at that path, which leaves beat
            // null.
            beat.beat = Resources.Load<GameObject>("Beats/" + clientID);
            info = beat;
        }
        else
        {
            info = ScriptableObject.CreateInstance<InventoryItemAccessor>();
        }
        info.name = clientID;
        info.clientID = clientID;
        info.category = item.category;
        info.isDefault = item.isDefault;
        m_accessors[clientID] = info;
        return info;
    }

    // The equipped item of a category is saved as its position in the items data plus one (0: none).
    public void EquipItem(InventoryItem item, string category)
    {
        // The key comes from the category argument, not from item.category. An item at position 4
        // stores 5, while an item missing from the list gives IndexOf -1 and stores 0, the same as
        // nothing equipped.
        SaveDataManager.SetInt(EQUIPPED_KEY, category, MonoSingleton<InventoryItemManager>.Instance.GetAllItems().IndexOf(item) + 1);
    }

    public bool DoesCatagoryExist(string category)
    {
        // True only when a stored position above zero exists for the category, meaning something
        // has been equipped there.
        return SaveDataManager.GetInt(EQUIPPED_KEY, category, 0) > 0;
    }

    public InventoryItemAccessor GetCurrentlyEquippeditemFromCatagory(string category)
    {
        List<InventoryItem> items = MonoSingleton<InventoryItemManager>.Instance.GetAllItems();
        int index = SaveDataManager.GetInt(EQUIPPED_KEY, category, 0) - 1;
        // A stored 5 reads position 4; a stored 0, or a value past the list's end, gives null.
        return index >= 0 && index < items.Count ? GetItemInformation(items[index].clientID) : null;
    }
}
