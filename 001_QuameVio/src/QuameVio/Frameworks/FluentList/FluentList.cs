// Namespace QuameVio.Frameworks.FluentList: imported by MinimapMetaViewModel, which uses
// none of its members, so it is declared empty.
namespace QuameVio.Frameworks.FluentList
{
}
