/*
 * Reads two recorders kept by the SDKs in test runs: the Swrve SDK's Events list, whose payload
 * values are strings, and DeltaDNA's RecordedEvents, whose values are objects. One test covers
 * install and update events across restarts, and another reads the local notifications scheduled
 * at quit together with the ids stored in playerprefs.json.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// What the game tells the outside services: analytics events and local notifications.
	public class SdkJobTests
	{
		/// <summary>
		/// Filters the Swrve events by type "event" and the given name, and returns each payload in
		/// the order it was recorded.
		/// </summary>
		static List<Dictionary<string, string>> Named(string name)
		{
			return SwrveComponent.Instance.SDK.Events.Where(e => (string)e["type"] == "event" && (string)e["name"] == name)
				.Select(e => (Dictionary<string, string>)e["payload"]).ToList();
		}

		[Fact]
		public void TheInstallEventIsRecordedOnceAndTheUpdateEventOncePerNewVersion()
		{
			Session.StartFresh("Title");
			Session.Run("frames 5");
			Assert.Equal("1.0.0", Assert.Single(Named("appInstalled"))["version"]);
			Assert.Empty(Named("appUpdated"));
			EngineHost.Quit();

			// A second start at the same version must record neither an install nor an update.
			Session.Start("Title");
			Session.Run("frames 5");
			Assert.Empty(Named("appInstalled"));
			Assert.Empty(Named("appUpdated"));
			EngineHost.Quit();

			// GAME_VERSION sets the version the game reports, and finally clears it again so that
			// later tests see the default 1.0.0.
			System.Environment.SetEnvironmentVariable("GAME_VERSION", "1.1.0");
			try
			{
				Session.Start("Title");
				Session.Run("frames 5");
				Dictionary<string, string> update = Assert.Single(Named("appUpdated"));
				Assert.Equal("1.1.0", update["version"]);
				Assert.Equal("1.0.0", update["previousVersion"]);
				Assert.Empty(Named("appInstalled"));
				EngineHost.Quit();
			}
			finally { System.Environment.SetEnvironmentVariable("GAME_VERSION", null); }
		}

		// The parameters of the last analytics event of this name.
		public static Dictionary<string, object> LastEvent(string name)
		{
			// LINQ's Last throws InvalidOperationException when no event of that name has been
			// recorded.
			return (Dictionary<string, object>)DeltaDNA.DDNA.Instance.RecordedEvents.Last(e => (string)e["eventName"] == name)["eventParams"];
		}

		[Fact]
		public void AnalyticsEventsCarryAPurchaseAttemptAndTheLevelStartedAndCompleted()
		{
			// Online is switched back off in finally so that later tests do not inherit it.
			Session.Online(true);
			try
			{
				Session.StartFresh("WorldMap");
				Session.Run("frames 30", "click currencyStoreButton", "frames 10", "click contractedButtonsContainer/storeItem(Clone)/purchaseButton", "frames 10");
				// Single requires exactly one purchase-attempt store event; a second one would
				// fail the test.
				Dictionary<string, object> attempt = (Dictionary<string, object>)DeltaDNA.DDNA.Instance.RecordedEvents.Single(e => (string)e["eventName"] == "storeEvent"
					&& ((Dictionary<string, object>)e["eventParams"])["storeEffector"].ToString() == "PURCHASE_ATTEMPT")["eventParams"];
				Assert.Equal("coinspack1", attempt["itemName"]);
				// Equal compares boxed values here, so itemAmount must be recorded as an int; a
				// long 1000 would not match.
				Assert.Equal(1000, attempt["itemAmount"]);
				EngineHost.Quit();
				Session.Start("Gameplay");
				Session.Run("frames 400");
				Assert.Single(Named("GamePlay_start"));
				Assert.Equal("1", SwrveComponent.Instance.SDK.UserAttributes["currentPlayLevel"]);
				Session.Run("drag 540 1000 212 1325", "frames 240", "drag 540 1000 610 1325", "frames 240", "drag 540 1000 938 1325", "frames 900",
					"click PurchaseSuccessfulPopup(Clone)/confirmButton", "frames 300");
				Dictionary<string, object> completed = LastEvent("levelCompleted");
				Assert.Equal(1, completed["currentLevelNumber"]);
				Assert.Equal("WON", completed["levelOutcome"].ToString());
				// The three drags above are the three bubbles the level records as used.
				Assert.Equal(3, completed["bubblesUsed"]);
				EngineHost.Quit();
			}
			finally { Session.Online(false); }
		}

		[Fact]
		public void NotificationsAreScheduledAtQuitFromThePlayersLivesAndTheirIdsKept()
		{
			Session.StartFresh("WorldMap");
			Session.Run("frames 60");
			QuameVio.ZallaVan.SaveService.instance.playerData.life = 0;
			Session.Run("frames 2");
			// The quit time is taken just before Quit, and fire times are checked against it with
			// a margin of 60 seconds either way.
			System.DateTimeOffset quit = System.DateTimeOffset.Now;
			EngineHost.Quit();
			var scheduled = Area730.Notifications.AndroidNotifications.scheduledNotifications;
			// One life back after one interval, all five after five.
			long interval = QuameVio.ZallaVan.HeartReplenishTimer.restoreDurationInSecs;
			Assert.InRange((scheduled.Single(n => n.ID == 116).FireTime - quit).TotalSeconds, interval - 60, interval + 60);
			Assert.InRange((scheduled.Single(n => n.ID == 104).FireTime - quit).TotalSeconds, 5 * interval - 60, 5 * interval + 60);
			// The notification ids are kept in playerprefs.json under these two keys.
			string prefs = System.IO.File.ReadAllText(System.IO.Path.Combine(Session.DataDir, "playerprefs.json"));
			Assert.Contains("\"OneLifeRestored\"", prefs);
			Assert.Contains("\"HeartsFull\"", prefs);
		}
	}
}
