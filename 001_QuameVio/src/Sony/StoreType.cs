/*
 * Store kinds; only coins exist.
 */
namespace Sony
{
	public enum StoreType
	{
		COINS
	}
}
