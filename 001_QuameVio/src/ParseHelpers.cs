// Namespace ParseHelpers: imported by EventDisplayObject and ButtonEventPopupController, which use
// none of its members, so it is declared empty.
namespace ParseHelpers
{
}
