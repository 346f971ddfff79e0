/*
 * View-facing contract for a minimap meta view: its model, timer text and HUD visibility.
 */
namespace QuameVio.Minimap
{
	public interface IMinimapMetaViewModel
	{
		IMinimapMetaModel Model { get; set; }
		string TimerString { get; }
		bool HudIsVisible { get; }
		void GoToMinimapScene();
	}
}
