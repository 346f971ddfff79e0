using System;
using System.IO;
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
			Session.StartFresh("WorldMap");
			string store = Session.Run("frames 30", "click currencyStoreButton", "frames 10", "screen");
			Assert.Contains("coinAmount \"+ 1,000\"", store);
			Assert.Contains("hardCurrencyCost \"$0.99\"", store);
			Assert.Contains("coinAmount \"+ 80,000\"", store);
			Assert.Contains("hardCurrencyCost \"$49.99\"", store);
			int coins = SaveService.instance.playerData.GetCoins();
			Session.Run("click contractedButtonsContainer/storeItem(Clone)/purchaseButton", "frames 10");
			Assert.Contains("PurchaseFailPopup(Clone)", Player.Program.Screen());
			Assert.Equal(coins, SaveService.instance.playerData.GetCoins());
			EngineHost.Quit();
		}

		[Fact]
		public void APurchaseTheTestDefersIsKeptInTheSaveAsUnresolvedWithItsTransaction()
		{
			using (new LocalServer())
			{
				Session.StartFresh("WorldMap");
				Session.Run("frames 30", "click currencyStoreButton", "frames 10");
				UnityEngine.Purchasing.StandInStore.DeferNextPurchase();
				Session.Run("click contractedButtonsContainer/storeItem(Clone)/purchaseButton", "frames 60");
				Assert.Contains("PurchaseInitiatedPopup(Clone)", Player.Program.Screen());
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
				Session.StartFresh("WorldMap");
				Directory.CreateDirectory(Path.Combine(Session.DataDir, "backend", "players"));
				File.WriteAllText(Path.Combine(Session.DataDir, "facebook_users.json"), Users);
				File.WriteAllText(Path.Combine(Session.DataDir, "backend", "players", "100002.json"),
					"{\"facebookid\": \"100002\", \"highestLevelCompletedIndex\": 3, \"levelResults\": {\"0\": {\"levelIndex\": 0, \"score\": 1200, \"stars\": 3}}}");
				string map = Session.Run("frames 30", "click inboxButton", "frames 10", "click FacebookPopup(Clone)/confirmButton", "frames 60",
					"click PurchaseSuccessfulPopup(Clone)/confirmButton", "frames 200", "screen");
				Assert.Contains("Level5 <button>\n          regularLockedIcon\n          playerAvatarPlacement", map.Replace("\r", ""));
				string send = Session.Run("click settingsButton", "frames 20", "click sendLivesButton", "frames 60", "screen");
				Assert.Contains("m_nameText \"Bo\"", send);
				Assert.DoesNotContain("\"Cy\"", send);
				string leaderboard = Session.Run("click SendLivesPopup(Clone)/closeButton", "frames 30", "click Level1", "frames 60", "screen");
				Assert.Contains("m_userNameLabel \"Bo\"\n            m_scoreLabel \"1,200\"", leaderboard.Replace("\r", ""));
				Assert.DoesNotContain("\"Cy\"", leaderboard);
				EngineHost.Quit();
			}
		}
	}
}
