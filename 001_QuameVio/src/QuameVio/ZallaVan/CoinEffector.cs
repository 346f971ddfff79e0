namespace QuameVio.ZallaVan
{
	// Reason reported to analytics with every coin gain or spend.
	public enum CoinEffector
	{
		OTHER,
		IAP,
		IMPULSE_IAP,
		REWARD,
		STAR_CHEST,
		BUY_BOOSTER,
		BUY_LIVES,
		BUY_VOWEL,
		SCALED_SOLVE,
		SOLVE_THE_PUZZLE,
		LOW_BUBBLES,
		SECOND_CHANCE,
		WHEEL_SPIN,
		GOLDEN_SPIN,
		GOLDEN_SPIN_PACK_1,
		GOLDEN_SPIN_PACK_2
	}
}
