namespace QuameVio.ZallaVan
{
	// Keys of PlayerData.inventory. No item kind is in use yet, so the inventory stays empty.
	public enum ItemType
	{
	}
}
