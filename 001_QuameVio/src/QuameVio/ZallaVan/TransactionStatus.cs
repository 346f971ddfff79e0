namespace QuameVio.ZallaVan
{
	// State of an in-app purchase as ZALLAVANPurchaseService reports it. None is a transaction with
	// no result yet; Failed is any failure other than the player cancelling.
	public enum TransactionStatus
	{
		None,
		Initiated,
		Successful,
		Cancelled,
		Failed
	}
}
