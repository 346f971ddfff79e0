using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests
{
	// The cruise (Minimap) event as a player meets it on the map, with the content server running.
	// The game keeps the loaded schedule in a static, so each start that must read another schedule
	// is a Player process of its own, on a data folder kept from start to start.
	public class CruiseTests
	{
		static readonly string Data = Path.Combine(Session.DataDir, "play");
		static readonly string[] WinLevel1 = { "drag 540 1000 212 1325", "frames 240", "drag 540 1000 610 1325", "frames 240", "drag 540 1000 938 1325", "frames 900" };

		// A start of the Player on the map (or in the given scene), as its own process on the test's data
		// folder; its output.
		static string Start(string seed, params string[] lines)
		{
			return StartIn("WorldMap", seed, lines);
		}

		static string StartIn(string scene, string seed, params string[] lines)
		{
			return Session.Play(scene, seed, null, lines);
		}

		static void Fresh()
		{
			if (Directory.Exists(Data)) Directory.Delete(Data, true);
		}

		// The last screen of a start's output (each begins with the event manager's holder).
		static string LastScreen(string output)
		{
			return output.Substring(output.LastIndexOf("\nMinimapService\n"));
		}

		static JObject Save()
		{
			return JObject.Parse(File.ReadAllText(Path.Combine(Data, "saves", "save_local.json")));
		}

		// The served schedule with its event changed, encrypted as the game reads it; the content list
		// dates the files a second past their last date, so that a player who has them downloads them again.
		static void Schedule(LocalServer server, Action<JObject> change)
		{
			string path = Path.Combine(server.Folder, "MinimapEventDatabase.json");
			JArray cohorts = JArray.Parse(QuameVio.Encryption.Decrypt(File.ReadAllText(path)));
			change((JObject)cohorts[0]["minimapEvents"][0]);
			File.WriteAllText(path, QuameVio.Encryption.Encrypt(cohorts.ToString()));
			string list = Path.Combine(server.Folder, "TALTETRO.json");
			File.WriteAllText(list, Regex.Replace(File.ReadAllText(list), "\"lastModifiedOn\": \"(\\d+)\"", m => "\"lastModifiedOn\": \"" + (long.Parse(m.Groups[1].Value) + 1) + "\""));
		}

		static string Date(double hours)
		{
			return DateTime.UtcNow.AddHours(hours).ToString("yyyy-MM-ddTHH:mm:ssZ");
		}

		[Fact]
		public void TheMapsEventButtonShowsTheTimeLeftOfAnActiveEventOnly()
		{
			using (LocalServer server = new LocalServer())
			{
				Fresh();
				Assert.Matches("m_minimapHudButtonParent\\s+m_timeRemainingText \"\\d+:\\d\\d:\\d\\d:\\d\\d\"", Start("1", "frames 600", "screen"));

				// Not for players below its level, nor while one of its files is missing.
				Fresh();
				Schedule(server, e => e["requiredLevel"] = 10);
				Assert.DoesNotContain("m_minimapHudButtonParent", Start("1", "frames 600", "screen"));
				Fresh();
				Schedule(server, e => e["requiredLevel"] = 0);
				File.Delete(Path.Combine(server.Folder, "CruiseShip1_Level5.bytes"));
				Assert.DoesNotContain("m_minimapHudButtonParent", Start("1", "frames 600", "screen"));
			}
		}

		[Fact]
		public void TheEventButtonEntersTheCruiseWhoseLevelPlaysByItsRulesAndReturns()
		{
			using (LocalServer server = new LocalServer())
			{
				Fresh();
				string output = Start("1", new[] { "frames 600", "click MinimapMetaFtuePopup(Clone)/closeButton", "frames 60", "click m_goToMinimapButton", "frames 300", "scene", "screen",
					"click Level1/LevelButton(Clone)", "frames 60", "click confirmButton", "frames 400", "scene" }.Concat(WinLevel1).Concat(new[] { "click WinPopup(Clone)/confirmButton",
					"frames 600", "scene", "click Level1/LevelButton(Clone)", "frames 60", "screen" }).ToArray());
				Assert.Matches("\nMinimap\n[\\s\\S]*levelLabel \"5\"[\\s\\S]*\nGameplay\n[\\s\\S]*\nMinimap\n", output);
				Assert.Equal(1, (int)Save()["MinimapLevelNumberCompleted"]);
				// A won level is not played again.
				Assert.DoesNotContain("LevelInfoPopup(Clone)", LastScreen(output));

				// Without hearts, the next level offers hearts.
				JObject save = Save();
				save["life"] = 0;
				save["lastLifeReplenished"] = (long)(DateTime.Now - DateTime.MinValue).TotalSeconds;
				File.WriteAllText(Path.Combine(Data, "saves", "save_local.json"), save.ToString());
				Assert.Contains("BuyHeartsPopup(Clone)", LastScreen(Start("1", "frames 600", "click m_goToMinimapButton", "frames 300", "click Level2/LevelButton(Clone)", "frames 60", "screen")));
			}
		}

		[Fact]
		public void TheEventTabListsTheCruiseAndEntersIt()
		{
			using (LocalServer server = new LocalServer())
			{
				// A first start from the title, of a player past level 10 (where the tab opens) who has seen
				// the map's first-time popups.
				Fresh();
				Directory.CreateDirectory(Path.Combine(Data, "saves"));
				File.WriteAllText(Path.Combine(Data, "saves", "save_local.json"), "{ \"life\": 5, \"highestLevelCompletedIndex\": 9, \"hasSeenFTUEForStarChest\": true, "
					+ "\"hasSeenFTUEForEventTab\": true, \"hasShownMegaSpinPopup\": true, \"hasSeenDailySpin\": true }");
				string output = StartIn("Title", "1", "frames 120", "click littlePlayButton", "frames 600", "click LevelInfoPopup(Clone)/cancelButton", "frames 60",
					"click MinimapMetaFtuePopup(Clone)/closeButton", "frames 60", "click m_openButton", "frames 60", "screen", "click EventDisplayObject(Clone)/m_goButton",
					"frames 300", "scene");
				Assert.Matches("m_eventsGridGO\\s+EventDisplayObject\\(Clone\\)\\s+m_activeEventGO\\s+m_eventTimer \"\\d+:\\d\\d:\\d\\d:\\d\\d\"", output);
				Assert.Contains("\nMinimap\n", output);
			}
		}

		[Fact]
		public void WinningTheLastCruiseLevelGrantsThePrizeItsWindowShowedOnceWhateverTheSeed()
		{
			using (LocalServer server = new LocalServer())
			{
				// A cruise of one level.
				Schedule(server, e => e["levelsFileList"] = new JArray("CruiseShip1_Level1.bytes"));
				foreach (string seed in new[] { "1", "3" })
				{
					Fresh();
					string output = Start(seed, new[] { "frames 600", "click MinimapMetaFtuePopup(Clone)/m_playButton", "frames 300", "screen", "click Level1/LevelButton(Clone)",
						"frames 60", "click confirmButton", "frames 400" }.Concat(WinLevel1).Concat(new[] { "click WinPopup(Clone)/confirmButton", "frames 900",
						"click LannodexMinimapEventCollectPrizePopup(Clone)/closeButton", "frames 300", "screen", "click MultiRewardPopup(Clone)/confirmButton", "frames 600", "scene" }).ToArray());
					Match prize = Regex.Match(output, "Prize1 (\"<color=#ffff00ff>\\+(\\d+)</color> coins\")");
					int coins = int.Parse(prize.Groups[2].Value);
					Assert.Contains("m_text0 " + prize.Groups[1].Value, LastScreen(output));
					Assert.Contains("\nWorldMap\n", output);
					Assert.Equal(coins, (int)Save()["freeCoinsReceived"]);
				}

				// A new start grants nothing more.
				int granted = (int)Save()["freeCoinsReceived"];
				Assert.DoesNotContain("MultiRewardPopup(Clone)", Start("1", "frames 600", "screen"));
				Assert.Equal(granted, (int)Save()["freeCoinsReceived"]);
			}
		}

		[Fact]
		public void TheEventsIntroRunningOutAndEndedPopupsShowAndTheEndedEventCloses()
		{
			using (LocalServer server = new LocalServer())
			{
				Fresh();
				Schedule(server, e => e["endDateTime"] = Date(2));
				string output = Start("1", "frames 600", "screen", "click MinimapMetaFtuePopup(Clone)/closeButton", "frames 60", "screen",
					"click MinimapMetaTimeRunningOutPopup(Clone)/closeButton", "frames 60");
				Assert.Matches("\n +MinimapMetaFtuePopup\\(Clone\\)\n", output);
				Assert.Matches("MinimapMetaTimeRunningOutPopup\\(Clone\\)\\s+m_playButton <button>\\s+m_timeRemainingText \"1:5\\d:\\d\\d\"", LastScreen(output));

				// The event has ended: the next start downloads that schedule, the one after reads it.
				Schedule(server, e => e["endDateTime"] = Date(-1));
				Start("1", "frames 300");
				output = Start("1", "frames 600", "screen", "click MinimapMetaEventEnded(Clone)/closeButton", "frames 60", "screen");
				Assert.Matches("\n +MinimapMetaEventEnded\\(Clone\\)\n", output);
				Assert.DoesNotContain("m_minimapHudButtonParent", LastScreen(output));
				Assert.Contains("Cruise_Event_639028224000000000", Save()["MinimapCompletedEventIds"].ToString());
			}
		}
	}
}
