namespace QuameVio.ZallaVan
{
	// Kinds of reward a mission, chest, wheel or store can give. NONE is the empty reward.
	public enum GenericRewardType
	{
		NONE,
		COINS,
		HEARTS,
		UNLIMITED_HEART_HOURS,
		GOLDEN_SPINS,
		IN_GAME_VOWEL,
		IN_GAME_MEGA_SPIN,
		IN_GAME_SOLVE,
		PREMIUM_SPIN_BOOSTER,
		PLUS_BUBBLE_BOOSTER,
		SPELL_CHECKER_BOOSTER
	}
}
