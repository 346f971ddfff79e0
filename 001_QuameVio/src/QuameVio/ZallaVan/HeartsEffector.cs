/*
 * Plain enum of five values; it holds no logic.
 */
namespace QuameVio.ZallaVan
{
	public enum HeartsEffector
	{
		REGEN_TIMER,
		LEVEL_LOST,
		LEVEL_QUIT,
		APP_CLOSED,
		APP_RESUMED
	}
}
