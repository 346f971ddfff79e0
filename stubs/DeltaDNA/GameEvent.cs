// Stand-in for DeltaDNA.Params, GameEvent, Transaction and Product (deltaDNA SDK for Unity): builds the event dictionaries the game sends, with the SDK's parameter names.
using System;
using System.Collections.Generic;

namespace DeltaDNA
{
    /// <summary>
    /// Params keeps one key-to-value dictionary, and a Params given as a value is stored as a
    /// shallow copy of its dictionary taken at that moment. GameEvent nests its Params under
    /// eventName and eventParams. Transaction fills the transaction keys under the fixed event name
    /// "transaction". Product appends item and currency entries to lists it keeps under its own
    /// keys.
    /// </summary>
    public class Params
    {
        protected readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();

        public Params AddParam(string key, object value)
        {
            if (string.IsNullOrEmpty(key)) throw new ArgumentException("key must not be empty");
            m_Params[key] = value is Params ? ((Params)value).AsDictionary() : value;
            return this;
        }

        public object GetParam(string key)
        {
            object v;
            return m_Params.TryGetValue(key, out v) ? v : null;
        }

        public virtual Dictionary<string, object> AsDictionary() { return new Dictionary<string, object>(m_Params); }
    }

    public class GameEvent
    {
        protected readonly Params parameters = new Params();

        public GameEvent(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("event name must not be empty");
            Name = name;
        }

        public string Name { get; private set; }

        public GameEvent AddParam(string key, object value)
        {
            parameters.AddParam(key, value);
            return this;
        }

        public Dictionary<string, object> AsDictionary()
        {
            return new Dictionary<string, object> { { "eventName", Name }, { "eventParams", parameters.AsDictionary() } };
        }
    }

    public class Transaction : GameEvent
    {
        public Transaction(string name, string type, Product productsReceived, Product productsSpent) : base("transaction")
        {
            AddParam("transactionName", name);
            AddParam("transactionType", type);
            AddParam("productsReceived", productsReceived);
            AddParam("productsSpent", productsSpent);
        }

        public Transaction SetProductId(string productId) { AddParam("productID", productId); return this; }
        public Transaction SetServer(string server) { AddParam("transactionServer", server); return this; }
    }

    public class Product : Params
    {
        readonly List<object> m_Items = new List<object>();
        readonly List<object> m_Currencies = new List<object>();

        public Product AddItem(string name, string type, int amount)
        {
            m_Items.Add(new Dictionary<string, object>
            {
                { "item", new Dictionary<string, object> { { "itemName", name }, { "itemType", type }, { "itemAmount", amount } } }
            });
            m_Params["items"] = m_Items;
            return this;
        }

        public Product AddVirtualCurrency(string name, string type, int amount)
        {
            m_Currencies.Add(new Dictionary<string, object>
            {
                { "virtualCurrency", new Dictionary<string, object> { { "virtualCurrencyName", name }, { "virtualCurrencyType", type }, { "virtualCurrencyAmount", amount } } }
            });
            m_Params["virtualCurrencies"] = m_Currencies;
            return this;
        }

        public Product SetRealCurrency(string type, int amount)
        {
            m_Params["realCurrency"] = new Dictionary<string, object> { { "realCurrencyType", type }, { "realCurrencyAmount", amount } };
            return this;
        }
    }
}
