/*
 * Minimap HUD view base; subclasses decide how the no-hearts popup opens.
 */
using QuameVio.Popups;
using QuameVio.Windowing;

public abstract class MonoMinimapHudView : BaseView<IMinimapHudViewModel>, IMinimapHudView
{
	public abstract void OpenNoHeartsPopup();
}
