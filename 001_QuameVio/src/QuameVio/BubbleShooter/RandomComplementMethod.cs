namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Once: all complement bubbles of a randomizer share one complement colour. BY_POINT: each
	/// complement bubble draws its own.
	/// </summary>
	public enum RandomComplementMethod
	{
		BY_POINT,
		Once,
	}
}
