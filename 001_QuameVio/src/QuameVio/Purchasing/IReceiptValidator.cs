/*
 * Checks a product's receipt asynchronously and reports the verdict together with the product.
 */
using System;
using UnityEngine.Purchasing;

namespace QuameVio.Purchasing
{
    public interface IReceiptValidator
    {
        void Validate(Product product, Action<bool, Product> handleValidationComplete);
    }
}
