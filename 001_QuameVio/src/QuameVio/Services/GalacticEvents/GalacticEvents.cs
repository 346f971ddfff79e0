// Namespace QuameVio.Services.GalacticEvents: imported by the Lannodex HUD, service and AnimSFX, which use
// none of its members, so it is declared empty.
namespace QuameVio.Services.GalacticEvents
{
}
