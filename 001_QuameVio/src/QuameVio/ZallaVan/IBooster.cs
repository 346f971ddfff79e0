namespace QuameVio.ZallaVan
{
	// A booster instantiated by BoosterManager: bound once to the shooter, then activated by the
	// wheel or the store.
	public interface IBooster
	{
		BoosterType boosterType { get; }
		void Init(IZallaVanBubbleShooter bubbleShooter);
		void Activate(bool skipAnimation = false);
	}
}
