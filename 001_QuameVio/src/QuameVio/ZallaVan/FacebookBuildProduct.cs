/*
 * Serializable product entry, set in the Inspector and read-only in code. Its index, title,
 * description, price and sku match the parameters that
 * FacebookBuildAutomatorCode.GenerateImpulseIapCode takes to build a product page.
 */
using System;
using UnityEngine;

namespace QuameVio.ZallaVan
{
    [Serializable]
    public class FacebookBuildProduct
    {
        [SerializeField] private int _index;
        [SerializeField] private string _title;
        [SerializeField] private string _description;
        [SerializeField] private float _price;
        [SerializeField] private string _sku;

        public int Index { get { return _index; } }
        public string Title { get { return _title; } }
        public string Description { get { return _description; } }
        public float Price { get { return _price; } }
        public string Sku { get { return _sku; } }
    }
}
