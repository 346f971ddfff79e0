// Declares the namespace QuameVio.ZallaVan.GameEvents, which Deeplinks imports; no type of it is used.
namespace QuameVio.ZallaVan.GameEvents
{
}
