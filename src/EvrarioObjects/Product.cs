/*
 * Plain data types: a store product together with the inventory item codes it grants, and a single
 * catalogue item.
 */
namespace EvrarioObjects
{
    public class Product
    {
        public string clientID;
        public string category;
        public string localizedPrice;
        private readonly string[] m_itemCodes;

        public Product(string clientID, string category, params string[] itemCodes)
        {
            this.clientID = clientID;
            this.category = category;
            // The params array is stored as given; a product built with no codes holds an empty
            // array.
            m_itemCodes = itemCodes;
        }

        public string[] GetInventoryItemCodes()
        {
            // Returns the stored array itself, so any change a caller makes to it also changes the
            // product.
            return m_itemCodes;
        }
    }

    // One entry of Resources/items.json; xp > 0 marks an item won with XP at that total.
    public class InventoryItem
    {
        public string code;
        public string clientID;
        public string category;
        public string rarity;
        public int xp;
        public bool isDefault;
    }
}
