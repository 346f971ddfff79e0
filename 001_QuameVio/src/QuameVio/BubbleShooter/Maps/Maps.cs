// Namespace QuameVio.BubbleShooter.Maps: imported by MultiRewardPopup and NewWorldPopup, which use
// none of its members, so it is declared empty.
namespace QuameVio.BubbleShooter.Maps
{
}
