/*
 * Runs the Player three times as separate processes inside one LocalServer, so what one run sends
 * waits on the server for the next run. The first user sends a life twice. The friend loses a
 * heart, asks for a life and accepts the waiting one. The first user's last run then finds the ask
 * in the inbox.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	// Lives between friends, through the game's backend (the local server) and the stand-in sign-in.
	public class SocialJobTests
	{
		/// <summary>
		/// Builds the path and content pair that Play writes into the data folder: the signed-in
		/// user and one friend marked installed, with no pending requests.
		/// </summary>
		static string[] Users(string me, string meName, string friend, string friendName)
		{
			return new[] { "facebook_users.json", "{\"me\": {\"id\": \"" + me + "\", \"name\": \"" + meName + " Example\", \"first_name\": \"" + meName + "\"}, " +
				"\"friends\": [{\"id\": \"" + friend + "\", \"name\": \"" + friendName + " Example\", \"first_name\": \"" + friendName + "\", \"installed\": true}], \"requests\": []}" };
		}

		// The cruise event's introduction is closed, the map's settings sign the player in; the sign-in reward is confirmed.
		static readonly string[] SignIn = { "frames 60", "click MinimapMetaFtuePopup(Clone)/closeButton", "frames 30", "click settingsButton", "frames 30", "click SettingsPopup(Clone)/facebookButton", "frames 120",
			"click PurchaseSuccessfulPopup(Clone)/confirmButton", "frames 300" };

		static readonly string[] SendLife = { "click settingsButton", "frames 30", "click sendLivesButton", "frames 120", "click m_toggle", "frames 5", "click m_sendButton", "frames 200" };

		[Fact]
		public void ALifeSentOnceADayAndAnAskForLivesReachTheFriendsInboxWhereAcceptingAddsTheLife()
		{
			using (new LocalServer())
			{
				// SendLife runs twice in this run, yet only one send request is logged, so the
				// second attempt never reaches the server.
				string ann = Session.Play("WorldMap", "1", Users("100001", "Ann", "100002", "Bo"), SignIn.Concat(SendLife).Concat(SendLife).ToArray());
				Assert.Single(Regex.Matches(ann, "AWS call sent to: \\S*/prod/sendplayermessage"));

				// Bo leaves a level after a shot, which costs a heart, asks Ann for a life, then opens the inbox.
				string bo = Session.Play("WorldMap", "1", Users("100002", "Bo", "100001", "Ann"), SignIn.Concat(new[] { "click Level1", "frames 30",
					"click LevelInfoPopup(Clone)/confirmButton", "frames 400", "drag 540 1000 212 1325", "frames 240", "click pauseButton", "frames 30", "click quitButton", "frames 30",
					"click ReturnToMapPopupLoseHeart(Clone)/confirmButton", "frames 200",
					"click lifeHud/plusButton", "frames 30", "click askFriendsButton", "frames 120", "click m_toggle", "frames 5", "click m_sendButton", "frames 200", "click BuyHeartsPopup(Clone)/cancelButton", "frames 60", "click inboxButton", "frames 120", "screen", "click m_toggle", "frames 5",
					"click m_acceptButton", "frames 120", "screen" }).ToArray());
				// The output is cut at each MinimapService line. With the two screen commands,
				// screens[1] holds the inbox before accepting (four lives after the lost heart)
				// and screens[2] holds it after (five lives).
				string[] screens = bo.Split("MinimapService\n");
				Assert.Single(Regex.Matches(screens[1], "m_messageLocalizer \"Ann sent you a life!\""));
				Assert.Contains("lifeCount \"4\"", screens[1]);
				Assert.Contains("lifeCount \"5\"", screens[2]);

				ann = Session.Play("WorldMap", "1", Users("100001", "Ann", "100002", "Bo"), SignIn.Concat(new[] { "click inboxButton", "frames 120", "screen" }).ToArray());
				Assert.Contains("m_messageLocalizer \"Bo asked you for a life!\"", ann);
			}
		}
	}
}
