// Namespace QuameVio.BubbleShooter.SaveData: imported by MultiRewardPopup, which uses none of its
// members, so it is declared empty.
namespace QuameVio.BubbleShooter.SaveData
{
}
