/*
 * Kinds of Facebook action: login attempt, login, logout, invite and share.
 */
namespace QuameVio.ZallaVan
{
	public enum FacebookEffector
	{
		ATTEMPT_LOGIN,
		LOGIN,
		LOGOUT,
		INVITE,
		SHARE
	}
}
