// Stand-in for UnityEngine.Purchasing Product, ProductDefinition, ProductMetadata, ProductCollection and ProductType (Unity IAP): the products the game configured, with their ids, prices and receipts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable = 0, NonConsumable = 1, Subscription = 2 }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = string.IsNullOrEmpty(storeSpecificId) ? id : storeSpecificId;
            this.type = type;
        }

        public ProductDefinition(string id, ProductType type) : this(id, null, type) { }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as ProductDefinition;
            return other != null && id == other.id;
        }

        public override int GetHashCode() { return id == null ? 0 : id.GetHashCode(); }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }

        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
            // Every product starts as available to buy here, whereas in Unity IAP
            // availableToPurchase follows what the store reported for the product.
            availableToPurchase = true;
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
    }

    public class ProductCollection
    {
        readonly List<Product> m_Products = new List<Product>();

        internal void Add(Product p) { m_Products.Add(p); }

        public HashSet<Product> set { get { return new HashSet<Product>(m_Products); } }
        public Product[] all { get { return m_Products.ToArray(); } }

        public Product WithID(string id) { return m_Products.FirstOrDefault(p => p.definition.id == id); }
        public Product WithStoreSpecificID(string id) { return m_Products.FirstOrDefault(p => p.definition.storeSpecificId == id); }
    }
}
