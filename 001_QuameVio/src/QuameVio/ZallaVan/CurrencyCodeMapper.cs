/*
 * Maps an ISO currency code to the symbol a culture uses when formatting money. The table is built
 * on the first lookup from the region of every specific culture. A code that is not in the table
 * gives an empty string.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuameVio.ZallaVan
{
    public static class CurrencyCodeMapper
    {   
        private static Dictionary<string, string> _currencyCodeMap;

        #region Public
        public static string GetCurrencySymbol(string code)
        {
            if(_currencyCodeMap == null)
            {
                CreateCurrencyCodeMap();
            }

            // Dictionary.ContainsKey throws on a null key, so code must not be null.
            if(_currencyCodeMap.ContainsKey(code))
            {
                return _currencyCodeMap[code];
            }

            return string.Empty;
        }
        #endregion Public

        #region Private
        private static void CreateCurrencyCodeMap()
        {
            System.Globalization.CultureInfo[] cinfo = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures);

            // The capacity is the culture count. The final number of entries is usually smaller,
            // because many cultures share a currency.
            _currencyCodeMap = new Dictionary<string, string>(cinfo.Length);
            
            for (int i = 0; i < cinfo.Length; ++i)
            {
                // Each culture has its own try, so one failure only skips that culture and the
                // loop goes on.
                try
                {
                    System.Globalization.RegionInfo regionInfo = new System.Globalization.RegionInfo(cinfo[i].LCID);
                    // Add throws when a key already exists. For a currency shared by several
                    // cultures, only the first culture found keeps its symbol, and later ones are
                    // caught and skipped. The symbol returned therefore depends on the order of
                    // the culture list.
                    _currencyCodeMap.Add(regionInfo.ISOCurrencySymbol, cinfo[i].NumberFormat.CurrencySymbol);
                }
                catch
                {
                    // we do this as Unity's mono version crashes on Japanese locales...
                }
            }
        }
        #endregion Private
    }
}
