/*
 * In-app message status; SwrveMessageListener sets DISPLAYED while a message shows.
 */
namespace Sony
{
	public enum IAMState
	{
		IDLE,
		CHECKING,
		DISPLAYED
	}
}
