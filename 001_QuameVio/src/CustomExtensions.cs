// Namespace UnityEngine.UI.CustomExtensions: imported by MinimapViewModel, which uses
// none of its members, so it is declared empty.
namespace UnityEngine.UI.CustomExtensions
{
}
