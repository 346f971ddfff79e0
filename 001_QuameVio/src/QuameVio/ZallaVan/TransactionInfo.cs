using System;

namespace QuameVio.ZallaVan
{
	// One in-app purchase: the product, the store's transaction id and its state. Kept in
	// PlayerData.unresolvedPurchases while a purchase is only initiated.
	[Serializable]
	public class TransactionInfo
	{
		public string productId;
		public string transactionId;
		public TransactionStatus status;

		public TransactionInfo()
		{
		}

		public TransactionInfo(string productId, string transactionId, TransactionStatus status)
		{
			this.productId = productId;
			this.transactionId = transactionId;
			this.status = status;
		}
	}
}
