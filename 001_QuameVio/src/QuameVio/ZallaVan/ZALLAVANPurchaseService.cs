using System;
using System.Collections;
using QuameVio.Purchasing;
using UnityEngine;
using UnityEngine.Purchasing;

namespace QuameVio.ZallaVan
{
	/// <summary>
	/// The game's purchase front: starts the shared PurchaseService with the coin pack skus, checks
	/// receipts through the game's validator, and reports each purchase as a TransactionInfo whose
	/// productId is the sku suffix the caller passed (for example "coinspack1").
	/// </summary>
	public class ZALLAVANPurchaseService : BasePurchaseServiceInitializer
	{
		private static readonly string[] SkuSuffixes = { "coinspack1", "coinspack2", "coinspack3", "coinspack4", "coinspack5", "coinspack6" };

		[SerializeField]
		private string m_androidPublicKey = string.Empty;

		private IReceiptValidator m_receiptValidator;

		public bool isReady
		{
			get { return PurchaseService.Instance.PurchaseEnabled(); }
		}

		protected override string[] Skus
		{
			get
			{
				string[] skus = new string[SkuSuffixes.Length];
				for (int i = 0; i < SkuSuffixes.Length; i++)
				{
					skus[i] = GetSku(SkuSuffixes[i]);
				}
				return skus;
			}
		}

		protected override string AndroidIapKey
		{
			get { return m_androidPublicKey; }
		}

		protected override IReceiptValidator ReceiptValidator
		{
			get
			{
				if (m_receiptValidator == null)
				{
					m_receiptValidator = new WheelReceiptValidator();
				}
				return m_receiptValidator;
			}
		}

		public static string GetSku(string skuSuffix)
		{
			return Application.bundleIdentifier + "." + skuSuffix;
		}

		public string GetPrice(string skuSuffix)
		{
			return PurchaseService.Instance.GetProductPrice(GetSku(skuSuffix));
		}

		/// <summary>
		/// The callback gets Successful after the receipt is validated, Initiated for a purchase that the
		/// store left pending (its payment is still to be made), otherwise Failed. A successful
		/// purchase is confirmed with the store after the callback has granted it.
		/// </summary>
		public void Purchase(string skuSuffix, Action<TransactionInfo> callback)
		{
			PurchaseService.Instance.PurchaseProduct(GetSku(skuSuffix), (sku, product, success, fulfill) =>
			{
				TransactionInfo transactionInfo = new TransactionInfo();
				transactionInfo.productId = skuSuffix;
				transactionInfo.transactionId = product != null ? product.transactionID : null;
				transactionInfo.status = success ? TransactionStatus.Successful : IsPending(product) ? TransactionStatus.Initiated : TransactionStatus.Failed;

				if (callback != null)
				{
					callback(transactionInfo);
				}

				if (success && fulfill != null)
				{
					fulfill();
				}
			});
		}

		// A Google Play receipt whose purchase state is 4 is a pending purchase.
		private static bool IsPending(Product product)
		{
			if (product == null || !product.hasReceipt)
			{
				return false;
			}
			Hashtable receipt = MiniJSON.jsonDecode(product.receipt) as Hashtable;
			Hashtable payload = receipt == null ? null : MiniJSON.jsonDecode(receipt["Payload"].ToString()) as Hashtable;
			Hashtable purchase = payload == null ? null : MiniJSON.jsonDecode(payload["json"].ToString()) as Hashtable;
			return purchase != null && Convert.ToInt32(purchase["purchaseState"]) == 4;
		}
	}
}
