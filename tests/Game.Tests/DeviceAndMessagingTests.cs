using System.IO;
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

		[Fact]
		public void MapMessageRequestsTimeOutWithoutACampaignAndShowOneThatHasOneUntilAButtonDismissesIt()
		{
			Session.StartFresh("WorldMap");
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "swrve_campaigns.json"), "[{\"trigger\": \"iam.worldMap\", \"text\": \"A gift\", \"buttons\": ["
				+ "{\"name\": \"claim\", \"type\": \"custom\", \"action\": \"reward-{\\\"coins\\\": 100}\"}, {\"name\": \"close\", \"type\": \"dismiss\"}]}]");
			// The low-coins request (no campaign) times out first, then the map's own request shows its message.
			Session.Run("frames 30");
			Assert.Contains("SwrveMessage \"A gift\"", Player.Program.Screen());
			Assert.Equal(IAMState.DISPLAYED, IAM.InAppMessageStatus);
			Session.Run("click SwrveMessage/claim", "frames 5");
			Assert.Equal(IAMState.IDLE, IAM.InAppMessageStatus);
			Assert.DoesNotContain("SwrveMessage", Player.Program.Screen());
			Assert.Equal(100, SaveService.instance.playerData.GetCoins());
			EngineHost.Quit();
		}

		[Fact]
		public void SaleButtonShowsOnlineWithItsCampaignAndHidesOnceItsPurchasesAreCounted()
		{
			Session.StartFresh("WorldMap");
			EngineHost.Quit();
			File.WriteAllText(Path.Combine(Session.DataDir, "swrve_campaigns.json"), "[{\"trigger\": \"iam.coin_sale\", \"text\": \"Coin sale\", \"buttons\": ["
				+ "{\"name\": \"buy\", \"type\": \"custom\", \"action\": \"iap-{\\\"sku\\\": \\\"coinspack3\\\", \\\"coins\\\": 1000}\"}]}]");
			Session.Start("WorldMap");
			Session.Run("frames 30");
			Assert.DoesNotContain("iamSaleButton", Player.Program.Screen());
			EngineHost.Quit();
			Session.Online(true);
			try
			{
				Session.Start("WorldMap");
				Session.Run("frames 30", "click iamSaleButton", "frames 5");
				Assert.Contains("SwrveMessage \"Coin sale\"", Player.Program.Screen());
				// Billing answers unpaid: nothing is counted and the sale stays.
				Session.Run("click SwrveMessage/buy", "frames 30");
				Assert.Contains("PurchaseFailPopup(Clone)", Player.Program.Screen());
				Assert.Contains("iamSaleButton", Player.Program.Screen());
				EngineHost.Quit();
				// A purchase of the sale counted (a paid one cannot pass the receipt check here): the count it keeps.
				PlayerPrefs.SetInt("Sony_IamSalePurchasedAmount", 1);
				PlayerPrefs.Save();
				Session.Start("WorldMap");
				Session.Run("frames 30");
				Assert.DoesNotContain("iamSaleButton", Player.Program.Screen());
			}
			finally { Session.Online(false); }
			EngineHost.Quit();
		}

		// A fresh player's map opened from a push that carries the link; the push popup's accept button follows it.
		static string OpenedFromPush(string link)
		{
			Session.StartFresh("WorldMap");
			Session.Run("push {\"deeplink\": \"" + link.Replace("\"", "\\\"") + "\"}", "frames 30", "click acceptButton", "frames 30");
			return Player.Program.Screen();
		}

		[Fact]
		public void PushDeeplinksGrantRewardsBuyUnpaidOpenScreensAndRefuseBadJson()
		{
			OpenedFromPush("reward-{coins");
			Assert.Equal(0, SaveService.instance.playerData.GetCoins());
			Assert.Contains("PurchaseSuccessfulPopup(Clone)", OpenedFromPush("reward-{\"coins\": 100}"));
			Assert.Equal(100, SaveService.instance.playerData.GetCoins());
			Assert.Contains("MultiRewardPopup(Clone)", OpenedFromPush("reward-{\"coins\": 50, \"Ingame_Solve\": 3}"));
			Assert.Equal(50, SaveService.instance.playerData.GetCoins());
			Assert.Contains("PurchaseFailPopup(Clone)", OpenedFromPush("iap-{\"sku\": \"coinspack3\", \"coins\": 500}"));
			Assert.Equal(0, SaveService.instance.playerData.GetCoins());
			Assert.Contains("SettingsPopup(Clone)", OpenedFromPush("Show_settings"));
			EngineHost.Quit();
		}
	}
}
