// Namespace GameSceneData: imported by LannodexMinimapEventHUD, which uses
// none of its members, so it is declared empty.
namespace GameSceneData
{
}
