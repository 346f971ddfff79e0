// Stand-in for UnityEngine.Purchasing ConfigurationBuilder, StandardPurchasingModule, IGooglePlayConfiguration and UnityEngine.Purchasing.Extension module types (Unity IAP): keeps the products and settings the game configures.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IStoreConfiguration { }

    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    public enum FakeStoreUIMode { Default, StandardUser, DeveloperUser }

    public interface IGooglePlayConfiguration : IStoreConfiguration
    {
        void SetPublicKey(string key);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static StandardPurchasingModule s_Instance;

        StandardPurchasingModule() { }

        public static StandardPurchasingModule Instance()
        {
            if (s_Instance == null) s_Instance = new StandardPurchasingModule();
            return s_Instance;
        }

        /// <summary>
        /// Only stored here; nothing reads it. In Unity IAP, this setting chooses which dialogs the
        /// fake store shows when running in the editor.
        /// </summary>
        public FakeStoreUIMode useFakeStoreUIMode { get; set; }

        internal readonly GooglePlayConfiguration googlePlay = new GooglePlayConfiguration();
    }

    internal class GooglePlayConfiguration : IGooglePlayConfiguration
    {
        public string publicKey;
        /// <summary>
        /// The key is only kept on this object, whereas in Unity IAP it is passed on to the Google
        /// Play store.
        /// </summary>
        public void SetPublicKey(string key) { publicKey = key; }
    }

    public class ConfigurationBuilder
    {
        readonly List<IPurchasingModule> m_Modules = new List<IPurchasingModule>();

        ConfigurationBuilder(IPurchasingModule first, IPurchasingModule[] rest)
        {
            m_Modules.Add(first);
            if (rest != null) m_Modules.AddRange(rest);
            products = new HashSet<ProductDefinition>();
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            if (first == null) throw new ArgumentNullException("first");
            return new ConfigurationBuilder(first, rest);
        }

        public HashSet<ProductDefinition> products { get; private set; }

        public T Configure<T>() where T : IStoreConfiguration
        {
            foreach (var module in m_Modules)
            {
                var standard = module as StandardPurchasingModule;
                if (standard != null && standard.googlePlay is T) return (T)(object)standard.googlePlay;
                if (module is T) return (T)(object)module;
            }
            throw new ArgumentException("No binding for configuration type " + typeof(T));
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }
}
