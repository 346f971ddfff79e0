/*
 * State and actions a minimap meta view model works through: event flags, completed level number
 * and scene navigation.
 */
namespace QuameVio.Minimap
{
	public interface IMinimapMetaModel
	{
		bool RunningOutOfTimeShown { get; set; }
		bool FtuePopupShown { get; set; }
		bool RewardsGivenForActiveEvent { get; set; }
		int LevelNumberCompleted { get; set; }
		string ActiveEventId { get; set; }
		void GoToMinimapScene();
		void RecordEventIdAsComplete(string currentEventId);
	}
}
