namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A colour with its weight in a weighted draw.
	/// </summary>
	public struct ColorWeight
	{
		public BubbleColorMask color;
		public float weight;

		public ColorWeight(BubbleColorMask color, float weight)
		{
			this.color = color;
			this.weight = weight;
		}
	}
}
