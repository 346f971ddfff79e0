// Banner shown on a coin pack in the store.
public enum StoreFlag
{
	REGULAR,
	BONUS_DEAL,
	BEST_VALUE,
	POPULAR,
	SALE
}
