/*
 * Five stage values of a cruise ship event, STARTED through REWARDED.
 */
namespace Sony
{
	public enum CruiseShipEffector
	{
		STARTED,
		PROGRESS,
		WON,
		FAILED,
		REWARDED
	}
}
