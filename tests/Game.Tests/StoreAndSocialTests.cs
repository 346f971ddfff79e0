/*
 * Checks the coin store and the social sign-in through the Player, with a server address set for
 * every test. Most runs are separate processes with seeded data folders, read through screen dumps
 * and the saved JSON. A deferred purchase runs in process against LocalServer and polls frames
 * until the backend answers. The login tests seed a users file with one friend who plays and one
 * who does not.
 */
using System;
using System.IO;
using System.Linq;
using QuameVio.ZallaVan;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The coin store's prices and purchases, and the social stand-in as the map and the title reach it.
	public class StoreAndSocialTests : IDisposable
	{
		// Ann logs in; Bo plays (his cloud save has level 1 at 1,200), Cy does not.
		const string Users = "{\"me\": {\"id\": \"100001\", \"name\": \"Ann Example\", \"first_name\": \"Ann\"}, \"friends\": ["
			+ "{\"id\": \"100002\", \"first_name\": \"Bo\", \"installed\": true}, {\"id\": \"100003\", \"first_name\": \"Cy\", \"installed\": false}], \"requests\": []}";

		// Ann connects on the map (through the inbox) and confirms the connect reward; the map reloads.
		static readonly string[] LogIn = { "frames 30", "click inboxButton", "frames 10", "click FacebookPopup(Clone)/confirmButton", "frames 60",
			"click PurchaseSuccessfulPopup(Clone)/confirmButton", "frames 200" };

		public StoreAndSocialTests()
		{
			Session.Online(true);
		}

		public void Dispose()
		{
			Session.Online(false);
		}

		[Fact]
		public void TheCoinStoreShowsEachPacksCoinsAndPriceAndABuyAnswersUnpaid()
		{
			// An empty files array still clears the play folder and seeds nothing, so the purchase
			// starts from an empty save.
			string output = Session.Play("WorldMap", "1", new string[0], "frames 30", "click currencyStoreButton", "frames 10", "screen",
				"click contractedButtonsContainer/storeItem(Clone)/purchaseButton", "frames 10", "screen");
			Assert.Contains("coinAmount \"+ 1,000\"", output);
			Assert.Contains("hardCurrencyCost \"$0.99\"", output);
			Assert.Contains("coinAmount \"+ 80,000\"", output);
			Assert.Contains("hardCurrencyCost \"$49.99\"", output);
			Assert.Contains("PopupManager is queueing and opening PurchaseFailPopup(Clone)", output);
			// The child process wrote this save into the play subfolder, under save_local, as no
			// users file was seeded.
			var save = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(Session.DataDir, "play", "saves", "save_local.json")));
			Assert.Empty(save["deviceCoins"]);
			Assert.Equal(0, (int)save["freeCoinsReceived"]);
		}

		[Fact]
		public void APurchaseTheTestDefersIsKeptInTheSaveAsUnresolvedWithItsTransaction()
		{
			using (new LocalServer())
			{
				Session.StartFresh("WorldMap");
				Session.Run("frames 30", "click MinimapMetaFtuePopup(Clone)/closeButton", "frames 30", "click currencyStoreButton", "frames 10");
				UnityEngine.Purchasing.StandInStore.DeferNextPurchase();
				Session.Run("click contractedButtonsContainer/storeItem(Clone)/purchaseButton");
				// The receipt goes to the backend's check in real time, so the frames go on until its answer is in.
				for (int i = 0; i < 300 && !Player.Program.Screen().Contains("PurchaseInitiatedPopup(Clone)"); i++)
				{
					// 300 rounds of 10 ms bound the wait to roughly three seconds of sleep plus
					// frame time.
					System.Threading.Thread.Sleep(10);
					Session.Run("frames 1");
				}
				Assert.Contains("PurchaseInitiatedPopup(Clone)", Player.Program.Screen());
				// This test ran in process, so its save sits directly under DataDir, not in the
				// play subfolder the Play tests use.
				var save = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(Session.DataDir, "saves", "save_local.json")));
				var purchase = Assert.Single(save["unresolvedPurchases"].Children<Newtonsoft.Json.Linq.JProperty>());
				Assert.StartsWith("GPA.", purchase.Name);
				Assert.Equal(purchase.Name, (string)purchase.Value["transactionId"]);
				Assert.Equal("coinspack1", (string)purchase.Value["productId"]);
				EngineHost.Quit();
			}
		}

		[Fact]
		public void AfterLoginTheMapTheSendListAndALeaderboardShowOnlyFriendsWhoPlay()
		{
			using (new LocalServer())
			{
				// The output is normalised to \n so the multi-line Contains checks below match on
				// every platform.
				string output = Session.Play("WorldMap", "1", new[] { "facebook_users.json", Users, "backend/players/100002.json",
					"{\"facebookid\": \"100002\", \"highestLevelCompletedIndex\": 3, \"levelResults\": {\"0\": {\"levelIndex\": 0, \"score\": 1200, \"stars\": 3}}}" },
					new[] { "frames 30", "click MinimapMetaFtuePopup(Clone)/closeButton" }.Concat(LogIn).Concat(new[] { "screen", "click settingsButton", "frames 20", "click sendLivesButton", "frames 60", "screen",
					"click SendLivesPopup(Clone)/closeButton", "frames 30", "click Level1", "frames 60", "screen" }).ToArray()).Replace("\r", "");
				Assert.Contains("Level5 <button>\n          regularLockedIcon\n          playerAvatarPlacement", output);
				Assert.Contains("m_nameText \"Bo\"", output);
				Assert.Contains("m_userNameLabel \"Bo\"\n            m_scoreLabel \"1,200\"", output);
				// The friend marked not installed appears in none of the three screen dumps.
				Assert.DoesNotContain("\"Cy\"", output);
			}
		}

		[Fact]
		public void InviteFriendsSendsTheRequestsAndPlayGoesOnAndAWonScoreIsShared()
		{
			// Three drags at fixed points play level 1 with seed 1 to a win, and the share text
			// repeats that win's score.
			string output = Session.Play("WorldMap", "1", new[] { "facebook_users.json", Users }, LogIn.Concat(new[] {
				"click Level1", "frames 60", "click facebookInviteButton", "frames 60", "click confirmButton", "frames 400",
				"drag 540 1000 212 1325", "frames 240", "drag 540 1000 610 1325", "frames 240", "drag 540 1000 938 1325", "frames 900",
				"click PurchaseSuccessfulPopup(Clone)/confirmButton", "frames 300", "click WinPopup(Clone)/shareButton", "frames 10" }).ToArray());
			Assert.Contains("invites_sent : 1", output);
			Assert.Contains("PopupManager is opening WinPopup(Clone)", output);
			Assert.Contains(" - I just scored 2075 in Level 1.", output);
		}

		[Fact]
		public void APlayerWhoLoggedInIsStillLoggedInAtTheNextStartAndNotAfterLoggingOut()
		{
			Session.Play("Title", "1", new[] { "facebook_users.json", Users }, "frames 60", "click facebookButton", "frames 60");
			// With files null this run keeps the play folder the first run left, so it starts
			// already signed in. Pause and quit lead back to the map, whose settings show the
			// logout button, and clicking it logs out.
			string next = Session.Play("Title", "1", null, "frames 120", "click bigPlayButton", "frames 300", "click pauseButton", "frames 30", "screen",
				"click quitButton", "frames 60", "click settingsButton", "frames 20", "click SettingsPopup(Clone)/facebookButton", "frames 200");
			Assert.Contains("facebookButtonTextLocalizer \"Log Out\"", next);
			Assert.Contains("PlayerIDLabel \"100001\"", next);
			// A third start from the same folder shows Connect on the title, so the logout from
			// the second run was kept.
			Assert.Contains("facebookButton <button>\n      label \"Connect\"", Session.Play("Title", "1", null, "frames 120", "screen").Replace("\r", ""));
		}
	}
}
