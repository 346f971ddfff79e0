namespace BubbleShooter
{
	/// <summary>
	/// Target of the `using Debug = BubbleShooter.Debug;` aliases; no member of it is called.
	/// </summary>
	public static class Debug
	{
	}
}
