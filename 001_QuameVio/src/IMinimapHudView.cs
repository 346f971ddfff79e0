/// <summary>
/// Lets view-model code ask the HUD view to show its no-hearts popup.
/// </summary>
public interface IMinimapHudView
{
	void OpenNoHeartsPopup();
}
