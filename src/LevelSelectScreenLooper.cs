/*
 * Drives the level-select screen as the data source of a TableView, laying out each world as five
 * rows: a title, three rows of level buttons and a special-level row. Start counts the rows from
 * the level total and reloads the table. GetCellForIndexInTableView then maps each row to a world
 * and a first level number, and sets up a reused LevelMetaCell. Scrolling happens in coroutines
 * that first wait one frame, so the table has laid itself out. They convert a level number into a
 * world and then into a row index, then either jump or ease to that row. When the easing ends, a
 * hand hint can be shown there. Purchase callbacks and the Android helper's product event hide the
 * buttons for no-ads, all-levels and VIP.
 */
using System.Collections;
using Core.Utils;
using Tacticsoft;
using UI;
using UnityEngine;
using UnityEngine.UI;

    public class LevelSelectScreenLooper : XPBarScreen, ITableViewDataSource
    {
        [SerializeField]
        LevelMetaCell m_cellPrefab;
        [SerializeField]
        GameObject m_noAdsButton;
        [SerializeField]
        GameObject m_allLevelsButton;

        [SerializeField]
        TableView m_tableView;
        [SerializeField]
        LevelBlockConfig m_cellConfig;

        [SerializeField]
        CustomiseButton m_customiseButton;
        [SerializeField]
        AnimationCurve m_lerpToSpecialLevelAnimCurve;

        [SerializeField]
        private GameObject m_allLevelsButtonParent;

        /// <summary>
        /// Row heights returned to the TableView, so they decide the scroll positions. A cell also
        /// sets its own RectTransform height separately in LevelMetaCell.
        /// </summary>
        const float TITLE_HEIGHT = 65f;
        const float LEVEL_CELL_HEIGHT = 450f;
        const float SPECIAL_LEVEL_CELL_HEIGHT = 570f;
        /// <summary>
        /// An unlocked world whose title lies within this many scroll units of the top is shown
        /// from scroll 0 instead.
        /// </summary>
        const float SCROLL_THRESHOLD = 300f;
        /// <summary>
        /// Used as the easing duration in seconds by AnimateToScrollY.
        /// </summary>
        const float SPECIAL_LEVEL_SCROLL_SPEED = 1f;
        const float LEVEL_SCROLL_SPEED = 0.01f;

        /// <summary>
        /// Subtracted from a target row's scroll, so that row stops this far below the top edge.
        /// </summary>
        const float SPECIAL_LEVEL_SCROLL_OFFSET = 50;


        /// <summary>
        /// Row r belongs to world r / 5. Its remainder picks the layout: 0 is the title, 1 to 3 are
        /// level rows and 4 is the special level.
        /// </summary>
        const int ROWS_PER_WORLD = 5;
        /// <summary>
        /// Remainders 2 and 3 mark the level rows that start one or two rows of LevelsPerRow into
        /// the world. Remainder 1 starts at offset 0.
        /// </summary>
        const int SECOND_ROW = 2;
        const int MIDDLE_ROW = 3;
        /// <summary>
        /// Stays 0 until Start runs, so the table shows no rows before then.
        /// </summary>
        int m_nRows;

        float m_newScroll;

        protected override void Awake()
        {
            base.Awake();
            // Set in Awake so the data source is in place before Start or OnReEnable call
            // ReloadData.
            m_tableView.dataSource = this;
            // Subscribed from Awake until OnDestroy rather than while enabled, so the handler also
            // runs while the screen is inactive.
            GameEvents.SpecialLevelCellClosed += HandleUserClosedVideoRewardPopUp;

            transform.Find("ButtonGroup/VIPParent/ButtonVIP").gameObject.SetActive(false);
            Transform removeAd = transform.Find("ButtonGroup/NoAdsParent/ButtonRemoveAds");
            if (removeAd)
            {
                removeAd.gameObject.SetActive(false);
            }
            // Any product event from the Android helper re-runs SetButtons. SetButtons only ever
            // hides buttons, so repeat calls are harmless.
            CallAndroidHelper.GetProductEve += OnPurchase; 
        }

        protected override void Start()
        {
            base.Start();

            m_XPBarGO.ShowToolTip();

            // Ten levels are counted per world, and any remainder is dropped. For example, 53
            // levels give 5 worlds and 25 rows.
            int nWorlds = Mathf.FloorToInt(Core.Utils.MonoSingleton<LevelManager>.Instance.GetNumLevels() / 10f);
            m_nRows = nWorlds * ROWS_PER_WORLD;
            m_tableView.ReloadData();

            Core.Utils.MonoSingleton<MenuObserver>.Instance.SetCurrentScreen(GetScreenID());

            SetButtons();

            Core.Utils.MonoSingleton<Evrario.Market.SpecialOfferManager>.Instance.TryShowSpecialOfferAtLocation ("location_level_select_screen", false) ;

            // Runs after the reload so the coroutine's one-frame wait finds the rows already
            // measured.
            ScrollToHighestCompletedLevel();
        }

        void HandleUserClosedVideoRewardPopUp()
       {
           // The saved flag limits this scroll to the first time the popup closes.
           if (!SaveDataManager.GetBool("HAS_SEEN_SPECIAL_LEVEL_NEXT_POP_UP", false))
           {
                int levelInt = Core.Utils.MonoSingleton<LevelManager>.Instance.GetLastLevelCompletedForCustomiseScreen() + 1;

                // Since levelInt is the last completed level plus one, this scrolls toward the
                // last completed level plus two.
                ScrollToLevel(levelInt + 1);
                SaveDataManager.SetBool("HAS_SEEN_SPECIAL_LEVEL_NEXT_POP_UP", true);
           }
          
       }

        void SetButtons()
        {
            // Owning all levels hides both the all-levels button and its parent, but only when the
            // button reference is set.
            if (Core.Utils.MonoSingleton<LevelManager>.Instance.HasPurchasedAllLevels())
            {
                if (m_allLevelsButton != null)
                {
                    m_allLevelsButtonParent.SetActive (false);
                    m_allLevelsButton.SetActive(false);
                }
            }
            else
            {
                bool subscriptionEnabled = Core.Utils.MonoSingleton<Evrario.Market.SubscriptionManager>.Instance.GetSubscriptionEnabled();
                bool hasSubscriptionProduct = LooperProducts.HasSubscriptionProduct();
                //set to false if we don't have the subscription product and the subscription is enabled
                if (subscriptionEnabled && !hasSubscriptionProduct)
                {
                    m_allLevelsButton.SetActive(false);
                    m_allLevelsButtonParent.SetActive(false);
                }

            }
            

            // Either a no-ads purchase or the Android helper's RemoveAd flag hides the no-ads
            // button. Neither check shows it again.
            if (Core.Utils.MonoSingleton<Evrario.Market.ProductManager>.Instance.HasPurchasedNoAds() && m_noAdsButton != null)
            {
                m_noAdsButton.SetActive(false);
            }
            if(MonoSingleton<CallAndroidHelper>.Instance.RemoveAd)
            {
                m_noAdsButton.SetActive(false);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Paired with the removal in OnDisable, so the back key only reaches this screen while
            // it is enabled. C# ignores the repeated removal in OnDestroy when nothing is
            // attached.
            Core.Events.GeneralEvents.SystemBackPressed += OnBackPressed;
            UpdateXPBarToolTip();
        }

        void UpdateXPBarToolTip()
        {
            if (m_XPBarGO)
            {
                m_XPBarGO.ShowToolTip();
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Core.Events.GeneralEvents.SystemBackPressed -= OnBackPressed;
        }

        protected override void OnReEnable()
        {
            base.OnReEnable();
            // Reloading re-runs GetCellForIndexInTableView for the visible rows, so progress and
            // purchases made elsewhere show when the screen returns.
            m_tableView.ReloadData();
            UpdateXPBarToolTip();
        }

        //------------
        // Public Scroll Functions
        //------------
        public void SpecialLevelUnlock(int specialLevel)
        {
            // Delayed one frame, like the other scroll entry points, so the table has its layout
            // before a scroll is measured.
            StartCoroutine(OneFrameDelayedFancyAnimationActions(specialLevel));
        }

        public void ScrollToLevel(int level)
        {
            StartCoroutine(DelayScrollToLevel(level));

        }

        void ScrollToHighestCompletedLevel()
        {
            StartCoroutine(ScrollToUnlockedLevel());
        }

        //We need to scroll the table to a point where we should be able to see the hand animation, then we "animate" the table moving while we wait
        //this is to make the scroll not abrupt for the user
        IEnumerator AnimateToScrollY(float scrollY, float time, int cellToShowHand, bool isSpecialLevel)
        {

            // The curve maps elapsed time from 0 to 1 onto the blend between the start and target
            // scroll. Each step waits for the end of the frame.
            var startTime = Time.time;
            var startScrollY = m_tableView.scroll;
            var endTime = startTime + time;
            while (Time.time < endTime)
            {
                var interp = Mathf.InverseLerp(startTime, endTime, Time.time);
                m_tableView.scroll = Mathf.Lerp(startScrollY, scrollY, m_lerpToSpecialLevelAnimCurve.Evaluate(interp));
                yield return new WaitForEndOfFrame();
            }
            // Snaps to the exact target, because the last frame of the loop can stop short of it.
            // Only then is the hand requested, so the target row exists as a cell.
            m_tableView.scroll = scrollY;
            TryShowLevelHand(cellToShowHand, isSpecialLevel);
        }

        void TryShowLevelHand(int cellIndex, bool isSpecialLevel = true)
        {
            // The table returns null for a row it has no cell for, and then no hand appears.
            var cell = (LevelMetaCell)m_tableView.GetCellAtIndex(cellIndex);
            if (cell != null)
            {
                if (isSpecialLevel)
                {
                    cell.TryShowSpecialLevelHand(cellIndex);
                }
                else
                {
                    cell.TryShowNormalLevelHand();
                }
            }
        }

        IEnumerator OneFrameDelayedFancyAnimationActions(int specialLevel)
        {
            yield return null;

            //tableview deals in arrays, so levels per world is (rows * numLevels in each) - 1
            var levelsPerWorld = m_cellConfig.LevelsPerRow * (m_cellConfig.RowsPerBlock - 1); // subtract one because of the special cell
            // The special row shown is the one at the end of world marker - 1. For example,
            // LevelsPerRow 3 and RowsPerBlock 4 give 9. Special level 9 gives marker 1 and row 4,
            // which is world 0's special row.
            var marker = specialLevel / levelsPerWorld;
            int scroll = (ROWS_PER_WORLD * marker) - 1;
            // The row index is both the scroll target and the cell that gets the special hand.
            float newScroll = m_tableView.GetScrollForIndex(scroll, true);
            StartCoroutine(AnimateToScrollY(newScroll - SPECIAL_LEVEL_SCROLL_OFFSET, SPECIAL_LEVEL_SCROLL_SPEED, scroll, true));
        }

        IEnumerator DelayScrollToLevel(int levelNumber)
        {

            yield return null;

            //tableview deals in arrays, so levels per world is (rows * numLevels in each) - 1, plus the special cell
            var levelsPerWorld = m_cellConfig.LevelsPerRow * (m_cellConfig.RowsPerBlock - 1) + 1;

            // With 10 levels per world, level 18 gives world 1 (zero-based); it scrolls to that
            // world's title row at 5, and row 6, the first level row, gets the hand.
            var marker = levelNumber / levelsPerWorld;
            int scroll = ROWS_PER_WORLD * marker;
            float newScroll = m_tableView.GetScrollForIndex(scroll, true);

            int newScrollMarker = (ROWS_PER_WORLD * marker) + 1;

            // The view eases to the world's title row minus the offset. The normal hand is placed
            // on the level row just below it.
            StartCoroutine(AnimateToScrollY(newScroll - SPECIAL_LEVEL_SCROLL_OFFSET, SPECIAL_LEVEL_SCROLL_SPEED, newScrollMarker, false));
        }

        IEnumerator ScrollToUnlockedLevel()
        {

            yield return null;

            int unlockedLevel = Core.Utils.MonoSingleton<LevelManager>.Instance.GetLastLevelCompletedForCustomiseScreen() + 1;

            // Unlike the other scroll helpers, this one sizes a world as LevelsPerRow *
            // RowsPerBlock - 2. With 3 and 4 that is 10, so unlocked level 25 falls in world 2,
            // which starts at title row 10.
            var levelsPerWorld = m_cellConfig.LevelsPerRow * (m_cellConfig.RowsPerBlock) - 2;
            var marker = unlockedLevel / levelsPerWorld; //what "world" is this in?
            int scroll = ROWS_PER_WORLD * marker;
            float newScroll = m_tableView.GetScrollForIndex(scroll, true);
            if (newScroll <= SCROLL_THRESHOLD)
            {
                newScroll = 0;
            }
            // Jumps straight to the position without easing and without showing a hand.
            m_tableView.scroll = newScroll;
        }
        
        //------------
        // Public Events
        //------------
        public override void SendScreenEvent()
        {
            // Each screen event scrolls again to the world of the next level to play.
            ScrollToHighestCompletedLevel();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Every handler added in Awake or OnEnable is removed here, so a destroyed screen is
            // not called by these events.
            CallAndroidHelper.GetProductEve -= OnPurchase; 
            Core.Events.GeneralEvents.SystemBackPressed -= OnBackPressed;
            GameEvents.SpecialLevelCellClosed -= HandleUserClosedVideoRewardPopUp;
        }

        //------------
        // Public Buttons
        //------------
        public void OnCostumizationPressed()
        {
            Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot (AudioClips.MENU_SELECT, 2) ;
            LooperScreenManager.PushScreen(LooperScreenManager.Screen.CUSTOMIZATION_SCREEN);
        }

        public void OnRemoveAdsPressed()
        {
            Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot (AudioClips.MENU_SELECT, 2) ;
            // The argument is passed to the Android helper as it stands, before the store purchase
            // begins.
            MonoSingleton<CallAndroidHelper>.Instance.CallAndroid("50");
            Core.Utils.MonoSingleton<Evrario.Market.ProductManager>.Instance.BuyNoAds(NoAdsFinished);
        }

        void NoAdsFinished(EvrarioObjects.Product product, Evrario.Market.ProductManager.PurchaseResult result)
        {
            // On success, the ads manager is told first. The button hides only if the product
            // manager then reports no-ads as owned.
            if (result == Evrario.Market.ProductManager.PurchaseResult.SUCCESS)
            {
                Core.Utils.MonoSingleton<Core.Ads.AdsManager>.Instance.OnPurchasedNoAds();
                if (Core.Utils.MonoSingleton<Evrario.Market.ProductManager>.Instance.HasPurchasedNoAds())
                {
                    m_noAdsButton.SetActive(false);
                }
            }
        }

        public void OnAllLevelsPressed()
        {
            Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(AudioClips.MENU_SELECT, 2);
            Core.Analytics.Dispatcher.SendEvent("all_levels_pressed");

            // With no network, the no-connection popup is shown and no purchase is attempted.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Core.Utils.PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
            }
            else
            {
                Core.Utils.MonoSingleton<LevelManager>.Instance.BuyAllLevels(AllLevelsFinished);
            }
        }

        public void AllLevelsFinished(EvrarioObjects.Product product, Evrario.Market.ProductManager.PurchaseResult result)
        {
            // Reloading after a confirmed purchase reconfigures the visible cells with
            // hasUnlockedAllLevels set to true.
            if (result == Evrario.Market.ProductManager.PurchaseResult.SUCCESS && Core.Utils.MonoSingleton<LevelManager>.Instance.HasPurchasedAllLevels())
            {
                m_allLevelsButton.SetActive(false);
                m_tableView.ReloadData();
            }
        }

        public override void OnBackPressed()
        {
            // The back key does nothing while the customise button's FTUE is playing.
            if (!m_customiseButton.FTUEIsPlaying())
            {
                MonoSingleton<CallAndroidHelper>.Instance.CallAndroid("100");
                Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot (AudioClips.MENU_BACK, 2) ;
                LooperScreenManager.ReplaceScreen(LooperScreenManager.Screen.START_SCREEN);
            }
        }

        //
        // Data Source Functions
        //
        public int GetNumberOfCellsForTableView(TableView tableView)
        {
            return m_nRows;
        }

        public float GetSizeForIndexInTableView(TableView tableView, int row)
        {
            // Remainder 0 is a title and remainder 4 a special level. This order must match the
            // branches in GetCellForIndexInTableView.
            if (row % ROWS_PER_WORLD == 0)
            {
                return TITLE_HEIGHT;
            }

            if (row % ROWS_PER_WORLD == ROWS_PER_WORLD - 1)
            {
                return SPECIAL_LEVEL_CELL_HEIGHT;
            }

            return LEVEL_CELL_HEIGHT;
        }

        public TableViewCell GetCellForIndexInTableView(TableView tableView, int row)
        {
            // Read once per request, so each reload passes the current purchase state to every
            // cell it builds.
            var allLevelsUnlocked = Core.Utils.MonoSingleton<LevelManager>.Instance.HasPurchasedAllLevels();
            LevelMetaCell cell = tableView.GetReusableCell(m_cellPrefab.reuseIdentifier) as LevelMetaCell;
            if (cell == null)
            {
                cell = Instantiate(m_cellPrefab);
            }
            // Integer division already floors, so row 7 gives world 1. The world's first level is
            // world index times LevelManager's levels per world.
            int worldNum = Mathf.FloorToInt(row / ROWS_PER_WORLD);
            int firstLevelNum = worldNum * Core.Utils.MonoSingleton<LevelManager>.Instance.GetLevelsPerWorld();

            if (row % ROWS_PER_WORLD == 0)
            {
                cell.InitAsTitle(worldNum + 1);
            }
            else if (row % ROWS_PER_WORLD == ROWS_PER_WORLD - 1)
            {
                // The special cell shows the world's last level. With 10 levels per world, world 1
                // (row 9) passes level 19.
                cell.InitAsSpecialLevel(worldNum + 1, firstLevelNum + (Core.Utils.MonoSingleton<LevelManager>.Instance.GetLevelsPerWorld() - 1), allLevelsUnlocked);
            }
            else
            {
                // Remainder 1 keeps offset 0, 2 adds one row of LevelsPerRow and 3 adds two. With
                // LevelsPerRow 3 and 10 levels per world, row 7 starts at level 13.
                var offsetIndexInWorld = 0;
                if (row % ROWS_PER_WORLD == SECOND_ROW)
                {
                    offsetIndexInWorld = m_cellConfig.LevelsPerRow;
                }
                else if (row % ROWS_PER_WORLD == MIDDLE_ROW)
                {
                    offsetIndexInWorld += m_cellConfig.LevelsPerRow * 2;
                }
                firstLevelNum += offsetIndexInWorld;

                cell.Init(worldNum + 1, firstLevelNum, m_cellConfig.LevelsPerRow, allLevelsUnlocked);
            }
            return cell;
        }
        private void OnPurchase(string msg)
        {
            SetButtons();
        }
    }
