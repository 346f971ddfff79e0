// Namespace QuameVio.BubbleShooter.Models: imported by ZallaVanPopupService, which uses none of its
// members, so it is declared empty.
namespace QuameVio.BubbleShooter.Models
{
}
