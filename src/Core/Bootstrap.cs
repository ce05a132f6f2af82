/*
 * Runs a game's start-up in a fixed order. Awake builds the ordered list of init steps, lets a
 * subclass amend it, then runs every step in list order, all within Awake. Most steps are empty
 * virtuals for a game to override. The inventory step creates the inventory manager singleton, and
 * the last step starts the slow-device check only when SlowDeviceCheck reports one is needed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;

namespace Core
{
    // The boot object: runs the init steps in order; a game overrides the steps and amends the list.
    public class Bootstrap : MonoBehaviour
    {
        protected List<Action> m_initList;

        protected virtual void Awake()
        {
            // Steps run in this order, so an overridden step can rely only on the steps before it
            // having run.
            m_initList = new List<Action>
            {
                InitDebugger,
                InitServer,
                InitGameSettings,
                InitSaveDataManager,
                InitCrossPromotionInterstitialsAndBanners,
                InitAdsCanShowInterstitial,
                InitProductManager,
                InitInventoryItemManager,
                InitSubscriptionManager,
                CheckProjectEnableSlowDeviceCheck
            };
            // Runs after the list exists and before Init, so a subclass can insert, remove or
            // reorder steps.
            AmmendInitList();
            Init();
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void Init()
        {
            foreach (Action step in m_initList)
            {
                step();
            }
        }

        protected virtual void AmmendInitList()
        {
        }

        protected virtual void InitDebugger()
        {
        }

        protected virtual void InitServer()
        {
        }

        protected virtual void InitGameSettings()
        {
        }

        protected virtual void InitSaveDataManager()
        {
        }

        protected virtual void InitCrossPromotionInterstitialsAndBanners()
        {
        }

        protected virtual void InitAdsCanShowInterstitial()
        {
        }

        protected virtual void InitProductManager()
        {
        }

        protected virtual void InitInventoryItemManager()
        {
            // Touch does nothing; reading Instance is what finds or creates the manager.
            MonoSingleton<Evrario.Market.InventoryItemManager>.Instance.Touch();
        }

        protected virtual void InitSubscriptionManager()
        {
        }

        protected virtual void CheckProjectEnableSlowDeviceCheck()
        {
            if (SlowDeviceCheck.IsCheckNeeded())
            {
                SlowDeviceCheck.StartCheck();
            }
        }
    }
}
