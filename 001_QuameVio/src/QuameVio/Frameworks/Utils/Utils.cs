// Namespace QuameVio.Frameworks.Utils: imported by BaseMinimapInitializer, which uses
// none of its members, so it is declared empty.
namespace QuameVio.Frameworks.Utils
{
}
