/*
 * Looks up popups by key, opens and closes them, and reports the active popup and whether a
 * transition is running.
 */
namespace QuameVio.Popups
{
	public interface IPopupService
	{
		IPopup activePopup { get; }
		bool isTransitioning { get; }

		T GetPopup<T>(string popupKey) where T : class, IPopup;
		void OpenAndCloseOthers(IPopup popup);
		void OpenAndGoToFrontOfQueue(IPopup popup);
		void ClosePopup(IPopup popup);
		void CloseAllPopups();
		void ResetPopups();
	}
}
