using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuameVio.ZallaVan;
using Sony;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The device's and the messaging service's part: pause and focus, messages, pushes, deeplinks, gestures.
	public class DeviceAndMessagingTests
	{
		[Fact]
		public void PauseSchedulesNotificationsResumeCancelsThemAndFocusLossMutes()
		{
			Session.StartFresh("WorldMap");
			Session.Run("frames 30", "pause");
			Assert.Equal("TreasureHunt", PlayerPrefs.GetString("Sony_LPID_Let'sgoo"));
			Session.Run("resume");
			Assert.False(PlayerPrefs.HasKey("Sony_LPID_Let'sgoo"));
			Session.Run("focus off");
			Assert.Equal(0f, AudioManager.instance.bgmVolume);
			Session.Run("focus on");
			Assert.Equal(1f, AudioManager.instance.bgmVolume);
			EngineHost.Quit();
		}

		// A campaigns file for the messaging stand-in: one message on the trigger, whose one custom button runs the link.
		static string[] Campaign(string trigger, string button, string link)
		{
			var message = new JObject { { "trigger", trigger }, { "text", "Offer" }, { "buttons", new JArray(new JObject { { "name", button }, { "type", "custom" }, { "action", link } }) } };
			return new[] { "swrve_campaigns.json", new JArray(message).ToString() };
		}

		static string Push(string link)
		{
			return "push " + new JObject { { "deeplink", link } }.ToString(Formatting.None);
		}

		[Fact]
		public void MapMessageRequestsTimeOutWithoutACampaignAndShowOneThatHasOneUntilItIsDismissed()
		{
			Session.StartFresh("WorldMap");
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "swrve_campaigns.json"), "[{\"trigger\": \"iam.worldMap\", \"text\": \"News\", \"buttons\": [{\"name\": \"close\", \"type\": \"dismiss\"}]}]");
			// The low-coins request (no campaign) times out first, then the map's own request shows its message.
			Session.Run("frames 30");
			Assert.Contains("SwrveMessage \"News\"", Player.Program.Screen());
			Assert.Equal(IAMState.DISPLAYED, IAM.InAppMessageStatus);
			Session.Run("click SwrveMessage/close", "frames 5");
			Assert.Equal(IAMState.IDLE, IAM.InAppMessageStatus);
			Assert.DoesNotContain("SwrveMessage", Player.Program.Screen());
			EngineHost.Quit();
		}

		// Each run a new player's map, opened from a push with one link; then the map's message with another.
		[Fact]
		public void DeeplinksFromPushesAndMessagesGrantRewardsBuyUnpaidOpenScreensAndRefuseBadJson()
		{
			string run = Session.Play("WorldMap", "1", Campaign("iam.worldMap", "settings", "Show_settings"),
				Push("reward-{coins"), "frames 30", "click acceptButton", "frames 60", "click SwrveMessage/settings", "frames 30", "screen");
			Assert.Contains("Unable to decode rewards JSON", run);
			Assert.DoesNotContain("RewardPopup(Clone)", run);
			Assert.Contains("SettingsPopup(Clone)", run);

			run = Session.Play("WorldMap", "1", Campaign("iam.worldMap", "buy", "iap-{\"sku\": \"coinspack3\", \"coins\": 500}"),
				Push("reward-{\"coins\": 50, \"Ingame_Solve\": 3}"), "frames 30", "click acceptButton", "frames 30", "screen",
				"click MultiRewardPopup(Clone)/confirmButton", "frames 60", "click SwrveMessage/buy", "frames 30", "screen");
			Assert.Matches("\n +MultiRewardPopup\\(Clone\\)\n", run);
			Assert.Contains("PurchaseFailPopup(Clone)", run);
			Assert.Contains("\"freeCoinsReceived\": 50,", File.ReadAllText(Path.Combine(Session.DataDir, "play", "saves", "save_local.json")));

			// A deeplink push closed unaccepted; back on the map after a level, a coins push's accept grants those coins alone.
			Session.Play("WorldMap", "1", new string[0], Push("reward-{\"coins\": 50}"), "frames 30", "click closeButton", "frames 60", "click Level1", "frames 30",
				"click LevelInfoPopup(Clone)/confirmButton", "frames 400", "click pauseButton", "frames 30", "click quitButton", "push {\"coins\": 20}", "frames 120", "click acceptButton", "frames 60");
			Assert.Contains("\"totalPurchased\": 20,", File.ReadAllText(Path.Combine(Session.DataDir, "play", "saves", "save_local.json")));
		}

		[Fact]
		public void SaleButtonShowsOnlineWithItsCampaignAndHidesOnceItsPurchasesAreCounted()
		{
			string[] sale = Campaign("iam.coin_sale", "buy", "iap-{\"sku\": \"coinspack3\", \"coins\": 1000}");
			Assert.DoesNotContain("iamSaleButton", Session.Play("WorldMap", "1", sale, "frames 30", "screen"));
			Session.Online(true);
			try
			{
				// Its timer counts down to the sale's end, in hours (whole days counted in), minutes and seconds.
				DateTimeOffset end = (DateTimeOffset)JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "GameConstants.json")))["iamSaleInfo"]["endDate"];
				TimeSpan before = end - DateTimeOffset.Now;
				string timer = Session.Play("WorldMap", "1", sale, "frames 30", "screen");
				TimeSpan after = end - DateTimeOffset.Now;
				string[] label = Regex.Match(timer, "timerLabel \"(\\d+):(\\d\\d):(\\d\\d)\"").Groups.Cast<Group>().Skip(1).Select(g => g.Value).ToArray();
				TimeSpan shown = new TimeSpan(int.Parse(label[0]), int.Parse(label[1]), int.Parse(label[2]));
				Assert.InRange(shown, after - TimeSpan.FromSeconds(1), before);
				// Billing answers unpaid: nothing is counted and the sale stays.
				string run = Session.Play("WorldMap", "1", sale, "frames 30", "click iamSaleButton", "frames 5", "click SwrveMessage/buy", "frames 30", "screen");
				Assert.Contains("PurchaseFailPopup(Clone)", run);
				Assert.Contains("iamSaleButton", run);
				// A purchase of the sale counted earlier (a paid one cannot pass the receipt check here), as the count is kept.
				string[] counted = { sale[0], sale[1], "playerprefs.json", "{\"Sony_IamSaleID\": \"COINSALE_DEFAULT\", \"Sony_IamSalePurchasedAmount\": 1}" };
				Assert.DoesNotContain("iamSaleButton", Session.Play("WorldMap", "1", counted, "frames 30", "screen"));
			}
			finally { Session.Online(false); }
		}

		[Fact]
		public void CircleStrokesAroundTheCornerFlagATesterButStraightOrShortOnesDoNot()
		{
			Session.StartFresh("Gameplay");
			Session.Run("frames 30", "drag 100 100 900 1700", "drag 540 960 560 980");
			Assert.False(SaveService.instance.playerData.isTester);
			// The turn of each step is summed around the stroke's centre; the stroke circles three times.
			string circle = "drag";
			for (int step = 0; step <= 36; step++)
				circle += " " + (int)(300 + 280 * System.Math.Cos(step * System.Math.PI / 6)) + " " + (int)(300 + 280 * System.Math.Sin(step * System.Math.PI / 6));
			Session.Run(circle);
			Assert.True(SaveService.instance.playerData.isTester);
			EngineHost.Quit();
		}
	}
}
