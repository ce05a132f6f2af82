// Stand-in for the store billing service: products are known at once with a placeholder price; nothing is ever paid.
using System;
using System.Collections.Generic;
using Core.Utils;
using EvrarioObjects;

namespace Evrario.Market
{
    public class ProductManager : MonoSingleton<ProductManager>
    {
        public enum PurchaseResult
        {
            SUCCESS,
            FAILED
        }

        public const string CATEGORY_NO_ADS = "no_ads";
        public const string CATEGORY_LEVELS = "levels";
        public const string CATEGORY_SUBSCRIPTIONS = "subscriptions";

        private readonly List<Product> m_products = new List<Product>();
        private readonly HashSet<string> m_purchased = new HashSet<string>();
        private bool m_fetchPending;

        public void RegisterProducts(LooperProducts products)
        {
            m_products.Clear();
            m_products.AddRange(products.GetProducts());
            foreach (Product product in m_products)
            {
                product.localizedPrice = "$0.00";
            }
            m_fetchPending = true;
        }

        // The store's answer to the fetch arrives on the next frame.
        private void Update()
        {
            if (m_fetchPending)
            {
                m_fetchPending = false;
                Core.Events.MarketEvents.SendProductsFetched();
            }
        }

        public Product GetProductWithClientID(string clientID)
        {
            return m_products.Find(p => p.clientID == clientID);
        }

        public List<Product> GetAllShopProducts(string category, bool unownedOnly)
        {
            return m_products.FindAll(p => p.category == category);
        }

        public string GetSubscriptionProductID()
        {
            Product product = m_products.Find(p => p.category == CATEGORY_SUBSCRIPTIONS);
            return product == null ? null : product.clientID;
        }

        public void BuyProduct(string clientID, Action<Product, PurchaseResult> callback)
        {
            Console.WriteLine("Billing: purchase " + clientID + " refused");
            if (callback != null)
            {
                callback(GetProductWithClientID(clientID), PurchaseResult.FAILED);
            }
        }

        public void BuyProduct(Product product, Action<Product, PurchaseResult> callback)
        {
            BuyProduct(product == null ? null : product.clientID, callback);
        }

        public void BuyNoAds(Action<Product, PurchaseResult> callback)
        {
            Product product = m_products.Find(p => p.category == CATEGORY_NO_ADS);
            BuyProduct(product, callback);
        }

        public void RestorePurchases(Action<Product, PurchaseResult> callback)
        {
            Console.WriteLine("Billing: restore refused");
            if (callback != null)
            {
                callback(null, PurchaseResult.FAILED);
            }
        }

        public bool HasPurchasedProduct(string clientID)
        {
            return clientID != null && m_purchased.Contains(clientID);
        }

        public bool HasPurchasedNoAds()
        {
            return HasPurchasedInCategory(CATEGORY_NO_ADS);
        }

        public bool HasPurchasedSubscription()
        {
            return HasPurchasedInCategory(CATEGORY_SUBSCRIPTIONS);
        }

        private bool HasPurchasedInCategory(string category)
        {
            return m_products.Exists(p => p.category == category && m_purchased.Contains(p.clientID));
        }

        // Tests only: the one way a product becomes owned.
        public void SetPurchasedForTest(string clientID)
        {
            m_purchased.Add(clientID);
        }
    }
}
