/*
 * Lists the unlocked customisation items of one category in a table view, three per row, and adds
 * VIP subscription beats the user doesn't own yet. Start gathers and sorts the items, sizes the
 * rows to fit the view and loads the table. ConfigVIP then sets the VIP header, resizes and moves
 * the table, and reloads it again after the frame ends. Equipping an item reloads the table and
 * marks the session as changed. The back handler reports that change, runs the callback set by
 * Config and pops the screen. Event handlers are added in Awake and removed in OnDestroy.
 */
using UnityEngine;
using UI;
using Core;
using Core.Utils;
using Core.Audio;
using Core.Analytics;
using Core.XP;
using System.Collections.Generic;
using System;
using Tacticsoft;
using UnityEngine.UI;
using Core.Notifications;
using EvrarioObjects;
using Evrario.Market;
using Core.Events;
using System.Collections;

public class MonoCategoryCustomiseScreen : XPBarScreen, ITableViewDataSource
{
    public const string CATEGORY_SUBSCRIPTIONS = "subscriptions";
    public const string CATEGORY_BEAT = "beat";

    [SerializeField] private TableView m_tableView;
    [SerializeField] private CustomiseMonoCategoryCell m_cellPrefab;
    [SerializeField] private string m_category;
    [SerializeField] private Notification[] m_notifications;
    [SerializeField] private RectTransform m_tableRect;
    [SerializeField] private VerticalLayoutGroup m_layoutGroup;

    [Header("VIP")]
    [SerializeField] private GameObject m_vipHeader;
    /// <summary>
    /// Table height used when subscriptions are enabled and a subscription product exists.
    /// </summary>
    private const float HEIGHT_OF_TABLE_VIEW = 1944;
    /// <summary>
    /// Anchored Y position used for the table when the VIP header is hidden.
    /// </summary>
    private const float TABLE_POSITION_NO_VIP = -350;
    private const int ITEMS_PER_ROW = 3;

    /// <summary>
    /// Row count, not item count: the item count divided by ITEMS_PER_ROW, rounded up.
    /// </summary>
    private int m_nRows;
    private List<InventoryItem> m_inventoryItems;
    /// <summary>
    /// Set by ItemEquipped and read only when the back button is pressed.
    /// </summary>
    private bool m_hasUserChangedItems;
    private const string AUDIO_BACK = "back";
    private const string AUDIO_ITEM_EQUIPPED = "start";
    private Action m_closeCallBack;

    /// <summary>
    /// Computed once in Start and returned for every row.
    /// </summary>
    private float m_cellHeight;

    protected override void Awake()
    {
        base.Awake();
        UIEvents.ItemEquipped += ItemEquipped;
        UIEvents.SubscriptionClosed += HandleSubClosed;
        GeneralEvents.SystemBackPressed += OnBackButtonPressed;
    }

    void HandleSubClosed()
    {
        // Pops this screen, then pushes the customisation screen again, so it is shown anew after
        // the subscription popup closes.
        ScreenManager.Instance.PopScreen();
        LooperScreenManager.PushScreen(LooperScreenManager.Screen.CUSTOMIZATION_SCREEN);
    }

    private void ConfigVIP()
    {
        bool subscriptionIsEnabled = SubscriptionManager.Instance.GetSubscriptionEnabled();
        bool hasSubscriptionProduct = LooperProducts.HasSubscriptionProduct();

        LooperServerObject.LooperGameSettings gameSettings = LooperGameSettingsManager.Instance.GetGameSettings();

        bool showSubButton = false;
        if (gameSettings != null && gameSettings.subscriptionSettings != null)
        {
            // Without settings or subscription settings, showSubButton stays false and the header
            // is hidden.
            showSubButton = UseStatsManager.Instance.NumberOfDaysSinceInstallIgnoringTime() >= gameSettings.subscriptionSettings.showSubscriptionButtonAfterXDays;
        }

        // The header shows only when subscriptions are enabled, no subscription product is
        // present, and the install-day threshold is met.
        m_vipHeader.SetActive(subscriptionIsEnabled == false || hasSubscriptionProduct == true ? false : showSubButton);

        if (subscriptionIsEnabled == true)
        {
            if (hasSubscriptionProduct)
            {
                ConfigTableViewHeight();
            }
        }

        // ConfigTablePos reads activeInHierarchy, so it has to run after the header's SetActive
        // above.
        ConfigTablePos();
        // Reloads once more at the end of the frame, so the table is rebuilt after this frame's
        // size and position changes.
        StartCoroutine(DelayReFresh());
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        UIEvents.ItemEquipped -= ItemEquipped;
        UIEvents.SubscriptionClosed -= HandleSubClosed;
        GeneralEvents.SystemBackPressed -= OnBackButtonPressed;
    }

    protected override void Start()
    {
        base.Start();
        HideXPBar(false);

        PopulateData();

        float tableViewHeight = (m_tableView.transform as RectTransform).rect.height;

        float cellPrefabHeight = (m_cellPrefab.transform as RectTransform).rect.height;

        // Rounds so that the view holds a whole number of rows plus a half. Example: a view 1000
        // high with a 300 cell gives 3.33 - 0.5 = 2.83, which rounds to 3, plus 0.5 is 3.5, so
        // each row is 1000 / 3.5 ≈ 285.7 high.
        float rows = tableViewHeight / cellPrefabHeight;
        rows -= 0.5f;
        rows = Mathf.Round(rows);
        rows += 0.5f;

        m_cellHeight = tableViewHeight / rows;

        m_tableView.dataSource = this;
        m_tableView.ReloadData();
        
		SaveDataManager.SetBool("has_seen_ftue", true);

        ConfigVIP();
    }

    private void PopulateData()
    {
        m_inventoryItems = MonoSingleton<XPManager>.Instance.GetAvailableAndUnlockedItemsForCustomisation(m_category);
        // List.Sort is not stable, so items that SortItems treats as equal may end up in any
        // order.
        m_inventoryItems.Sort(SortItems);

        bool subscriptionIsEnabled = SubscriptionManager.Instance.GetSubscriptionEnabled();
        bool hasSubscriptionProduct = LooperProducts.HasSubscriptionProduct();

        if (subscriptionIsEnabled == true)
        {
            if (hasSubscriptionProduct)
            {
                // Every code of every subscription product is checked. Only items whose theme info
                // has category beat are added.
                List<Product> vipProducts = ProductManager.Instance.GetAllShopProducts(CATEGORY_SUBSCRIPTIONS, false);
                foreach (Product vipProduct in vipProducts)
                {
                    foreach (var inventoryItemCode in vipProduct.GetInventoryItemCodes())
                    {
                        var beatInv = MonoSingleton<InventoryItemManager>.Instance.GetInventoryItem(inventoryItemCode);
                        if (beatInv != null)
                        {
                            InventoryItemAccessor item = MonoSingleton<InventoryItemThemeManager>.Instance.GetItemInformation(beatInv.clientID);
                            if (item && item.category == CATEGORY_BEAT)
                            {
                                if (!m_inventoryItems.Contains(beatInv))
                                {
                                    // Beats go in at index 1, after the first item (or first in an
                                    // empty list), so the later ones end up in front of the earlier
                                    // ones. Contains skips beats the user already owns.
                                    m_inventoryItems.Insert(Math.Min(1, m_inventoryItems.Count), beatInv);
                                }
                            }
                        }
                    }
                }
            }
        }

        // Example: 7 items give ceil(7 / 3) = 3 rows, with one item in the last row. An empty list
        // gives 0 rows.
        m_nRows = Mathf.CeilToInt((float)m_inventoryItems.Count / ITEMS_PER_ROW);
    }

    private void ItemEquipped(InventoryItemAccessor itemInfo)
    {
        m_hasUserChangedItems = true;

        MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_SELECT);
        m_tableView.ReloadData();
    }

    private IEnumerator DelayReFresh()
    {
        yield return new WaitForEndOfFrame();
        m_tableView.ReloadData();
    }

    public void OnBackButtonPressed()
    {
        MonoSingleton<CallAndroidHelper>.Instance.CallAndroid("100", null);
        MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.MENU_BACK);

        if (m_hasUserChangedItems)
        {
            // Sent only if at least one item was equipped while the screen was open.
            Core.Analytics.Dispatcher.SendEvent("costmetics_changed");
        }

        MonoSingleton<NotificationRefresher>.Instance.SetNotificationsRead(m_notifications);

        // The close callback runs before the screen is popped.
        if (m_closeCallBack != null)
        {
            m_closeCallBack();
        }

        MonoSingleton<ScreenManager>.Instance.PopScreen();
    }

    /// <summary>
    /// Stores the callback that OnBackButtonPressed runs. A later call replaces an earlier one.
    /// </summary>
    public void Config(Action callback)
    {
        m_closeCallBack = callback;
    }

    private void ConfigTableViewHeight()
    {
        m_tableRect.sizeDelta = new Vector2(m_tableRect.sizeDelta.x, HEIGHT_OF_TABLE_VIEW);
    }

    private void ConfigTablePos()
    {
        if (!m_vipHeader.activeInHierarchy)
        {
            m_tableRect.anchoredPosition = new Vector3(m_tableRect.anchoredPosition.x, TABLE_POSITION_NO_VIP);
        }
    }


    #region TableView implementation

    public int GetNumberOfCellsForTableView(TableView tableView)
    {
        return m_nRows;
    }

    public float GetSizeForIndexInTableView(TableView tableView, int row)
    {
        return m_cellHeight;
    }

    /// <summary>
    /// Reuses a cell when the table offers one, otherwise instantiates one from the prefab. Row r
    /// starts at item r * 3, so row 2 starts at index 6.
    /// </summary>
    public TableViewCell GetCellForIndexInTableView(TableView tableView, int row)
    {
        var cell = tableView.GetReusableCell(m_cellPrefab.reuseIdentifier) as CustomiseMonoCategoryCell;

        if (cell == null)
        {
            cell = UnityEngine.Object.Instantiate<CustomiseMonoCategoryCell>(m_cellPrefab);
            cell.name = "CustomiseMonoCategoryCell";
        }

        int index = row * ITEMS_PER_ROW;
        cell.Init(index, ITEMS_PER_ROW, m_inventoryItems);

        return cell;
    }

    #endregion TableView implementation

    /// <summary>
    /// Puts default items first. Items whose info is missing count as equal.
    /// </summary>
    private static int SortItems(InventoryItem p1, InventoryItem p2)
    {
        string item1 = p1.clientID;
        string item2 = p2.clientID;

        InventoryItemAccessor info1 = MonoSingleton<InventoryItemThemeManager>.Instance.GetItemInformation(item1);
        InventoryItemAccessor info2 = MonoSingleton<InventoryItemThemeManager>.Instance.GetItemInformation(item2);

        if (info1 != null && info2 != null)
        {
            // Compares in reverse so that true sorts first. If p1 is default and p2 is not,
            // false.CompareTo(true) gives -1 and p1 goes first.
            return info2.isDefault.CompareTo(info1.isDefault);
        }
        else
        {
            return 0;
        }
    }
}
