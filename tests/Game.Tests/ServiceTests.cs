/*
 * Checks how the game meets outside services while a server address is set (switched on in the
 * constructor, off in Dispose). A store coin purchase run in this process fails and leaves the
 * balance as it was. A title-screen sign-in, run as a separate Player process from a seeded users
 * file, writes its reward into that user's own save.
 */
using System;
using System.IO;
using QuameVio.ZallaVan;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The outside services as the game reaches them: billing answers unpaid, sign-in from the local users file.
	public class ServiceTests : IDisposable
	{
		public ServiceTests()
		{
			Session.Online(true);
		}

		public void Dispose()
		{
			Session.Online(false);
		}

		[Fact]
		public void BuyingCoinsInTheStoreAnswersUnpaidAndGrantsNothing()
		{
			Session.StartFresh("WorldMap");
			Session.Run("frames 30", "click currencyStoreButton", "frames 10");
			// Read before buying, so the later equality shows the failed purchase added nothing.
			int coins = SaveService.instance.playerData.GetCoins();
			Session.Run("click contractedButtonsContainer/storeItem(Clone)/purchaseButton", "frames 10");
			Assert.Contains("PurchaseFailPopup(Clone)", Player.Program.Screen());
			Assert.Equal(coins, SaveService.instance.playerData.GetCoins());
			EngineHost.Quit();
		}

		[Fact]
		public void FacebookConnectOnTheTitleGrantsTheIncentiveToThePlayersSave()
		{
			Session.Play("Title", "1", new[] { "facebook_users.json", "{\"me\": {\"id\": \"100001\", \"name\": \"Ann Example\", \"first_name\": \"Ann\"}, \"friends\": [], \"requests\": []}" },
				"frames 60", "click facebookButton", "frames 60", "click PurchaseSuccessfulPopup(Clone)/confirmButton", "frames 120");
			// The signed-in player's own save holds the reward.
			var save = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(Session.DataDir, "play", "saves", "save_100001.json")));
			Assert.Equal(500, (int)save["freeCoinsReceived"]);
			Assert.True((bool)save["hasReceivedFacebookCoins"]);
		}
	}
}
