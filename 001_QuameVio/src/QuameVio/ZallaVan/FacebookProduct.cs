/*
 * Describes a purchasable coin pack: its URL, currency symbol, amount, and a display price built
 * once in the constructor.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class FacebookProduct
    {
        private string m_coinpackUrl;
        private string m_currencySymbol;
        private float m_amount;
        public string m_displayPrice;

        public FacebookProduct(string coinpackUrl, string currencySymbol, float amount)
        {
            m_coinpackUrl = coinpackUrl;
            m_currencySymbol = currencySymbol;
            m_amount = amount;

            // The symbol comes first, then the amount, so "$" and 1.99 give "$1.99". DisplayPrice
            // returns this stored string, and since the field is public, it can change
            // independently of Amount.
            m_displayPrice = m_currencySymbol + m_amount.ToString();
        }

        public string CoinpackUrl
        {
            get
            {
                return m_coinpackUrl;
            }
        }

        public string CurrencySymbol
        {
            get
            {
                return m_currencySymbol;
            }
        }

        public float Amount
        {
            get
            {
                return m_amount;
            }
        }

        public string DisplayPrice
        {
            get
            {
                return m_displayPrice;
            }
        }
    }
}
