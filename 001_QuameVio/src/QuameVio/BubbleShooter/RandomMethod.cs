namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// How a ColorRandomizer colours its bubbles. Weight: each bubble draws its own weighted colour.
	/// HTM: the bubbles of the group share one weighted colour. COMPLEMENT: as HTM, and complement
	/// bubbles take colours other than that shared one.
	/// </summary>
	public enum RandomMethod
	{
		Weight,
		HTM,
		COMPLEMENT,
	}
}
