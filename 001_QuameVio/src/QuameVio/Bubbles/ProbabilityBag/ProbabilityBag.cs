// Namespace QuameVio.Bubbles.ProbabilityBag: imported by LannodexMinimapEventHUD, which uses
// none of its members, so it is declared empty.
namespace QuameVio.Bubbles.ProbabilityBag
{
}
