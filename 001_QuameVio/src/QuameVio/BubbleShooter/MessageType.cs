namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Kind of a social inbox message, parsed by name from the request's data.
	/// </summary>
	public enum MessageType
	{
		SendLife,
		RequestLife,
	}
}
