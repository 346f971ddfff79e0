// Namespace QuameVio.Gamepanel: imported by PrizeWindowViewModel, which uses
// none of its members, so it is declared empty.
namespace QuameVio.Gamepanel
{
}
