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
	}
}
