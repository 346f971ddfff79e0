/*
 * Plain holder that pairs a social user's id with a display name.
 */
namespace QuameVio.BubbleShooter
{
    public class SocialUserData
    {
        public string userId;
        public string name;
    }
}
