// Namespace QuameVio.Modal: imported by BaseMinimapInitializer, which uses
// none of its members, so it is declared empty.
namespace QuameVio.Modal
{
}
