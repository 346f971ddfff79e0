namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A bubble whose colour comes from a ColorRandomizer.
	/// </summary>
	public interface IRandomizable
	{
		void Randomize();
		void Normalize();
	}
}
