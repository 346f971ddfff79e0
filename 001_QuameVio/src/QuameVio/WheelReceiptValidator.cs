using UnityEngine;
using UnityEngine.Purchasing;

namespace QuameVio
{
public class WheelReceiptValidator : QuameVio.Purchasing.IReceiptValidator
{
    #region Public methods
    /// <summary>
    /// Performs J-Validate interface and relays the IsValid results back to items handler.
    /// </summary>
    /// <param name="validatingProduct">Product to validate.</param>
    /// <param name="handleValidationComplete">Item handler method, which is called at the end of the jValidate call.</param>
    public void Validate(Product validatingProduct, System.Action<bool, Product> handleValidationComplete)
    {

		// With no callback there is nowhere to report, so it logs and skips verification entirely.
		if (handleValidationComplete == null)
		{
			global::LogIt.Error(this, "Cannot announce validation results.");
			return;
		}

		// Wraps the bool-only callback so the product travels back with the result.
		System.Action<bool> jValidationCallback = (bool isValid) =>
			{
				handleValidationComplete(isValid, validatingProduct);
			};

		// Validate returns nothing, and the outcome comes only through the callback.
		Sony.IapVerification.Instance.Verify(validatingProduct, jValidationCallback);
    }
    #endregion Public methods
}
}
