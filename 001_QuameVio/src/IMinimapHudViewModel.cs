/// <summary>
/// Declares no members; implementing it only marks a type as a HUD view model.
/// </summary>
public interface IMinimapHudViewModel
{
}
