/*
 * Nine transition values, each named origin screen then destination screen.
 */
namespace Sony
{
	public enum LoadType
	{
		LAUNCH_TITLE,
		TITLE_MAP,
		TITLE_GAME,
		MAP_GAME,
		GAME_MAP,
		MAP_CRUISE,
		CRUISE_MAP,
		CRUISE_GAME,
		GAME_CRUISE
	}
}
