namespace QuameVio.BubbleShooter
{
	// Marks a save model that BaseSaveService can keep and persist.
	public interface IPlayerData
	{
	}
}
