using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// What the scenes and the data hold for the word board, the wheel's wedges, the map's popups and the treasures.
	// A popup stays cached in static tables after an in-process run, so the runs that open map popups are Player processes.
	public class SceneDataTests
	{
		// A save file of a player with the given fields.
		static string[] Save(string fields)
		{
			return new[] { "saves/save_local.json", "{ \"life\": 5, " + fields + " }" };
		}

		// The word board's rows and the tiles shown in them, on the first screen of the output.
		static string WordBoardTiles(string screen)
		{
			string[] lines = screen.Replace("\r", "").Split('\n');
			int board = System.Array.IndexOf(lines, "WordBoard(Clone)");
			return string.Join(" ", lines.Skip(board + 1).TakeWhile(l => l.StartsWith(" "))
				.Where(l => l.StartsWith("  row") || l.StartsWith("    tile")).Select(l => l.Trim()));
		}

		[Fact]
		public void APhraseSitsInTheRowsTheWordBoardReads()
		{
			Session.StartFresh("Gameplay");
			Session.Run("frames 300");
			Assert.Equal("row0 row1 tile14 tile15 tile16 tile17 tile18 tile19 tile21 tile22 tile23 row2 row3", WordBoardTiles(Player.Program.Screen()));
			EngineHost.Quit();

			// Level 2, "HELLO WORLD": 11 letters.
			string output = Session.Play("WorldMap", "1", Save("\"highestLevelCompletedIndex\": 0"), "frames 120", "click Level2", "frames 60",
				"click LevelInfoPopup(Clone)/confirmButton", "frames 300", "screen");
			Assert.Equal("row0 row1 tile13 tile14 tile15 tile16 tile17 tile19 tile20 tile21 tile22 tile23 row2 row3", WordBoardTiles(output));
		}

		// The aim line's circles while the player holds the aim at the left wall (the Player's drag lets go at once), then the shot at the board.
		static int AimLineCircles()
		{
			InputFeed.PointerDown(new Vector2(540f, 1000f));
			InputFeed.PointerMove(new Vector2(60f, 900f));
			EngineHost.Step(3);
			int circles = Player.Program.Screen().Split('\n').Count(l => l == "AimLineCircle");
			InputFeed.PointerMove(new Vector2(212f, 1325f));
			InputFeed.PointerUp(new Vector2(212f, 1325f));
			EngineHost.Step(240);
			return circles;
		}

		[Fact]
		public void TheSuperWheelsPlusWedgeAddsShotsAndItsAimLineWedgeLengthensTheAimLine()
		{
			// With seed 3 the super wheel lands on "+4 Bubbles"; with 13 just before the spin on "Aim Line".
			string output = Session.Play("Gameplay", "3", new string[0], "frames 400", "drag 540 1000 212 1325", "frames 240", "click m_superButton/button", "frames 330", "screen", "frames 330", "screen");
			Assert.Matches("wedgeTitle \"\\+4 Bubbles\"[\\s\\S]*countText \"8\"[\\s\\S]*countText \"12\"", output);

			// Two stored mega spins in a row: the second lands on "+4 Bubbles" and grants them once.
			string spin = "click m_superButton/button\nframes 30\nclick BuySpinComfirmPopup(Clone)/confirmButton\nframes 900";
			output = Session.Play("Gameplay", "3", Save("\"m_trackedBoosterInventory\": [0, 0, 0, 0, 3, 0, 0, 0]"), "frames 400", spin, spin, "screen");
			Assert.Contains("countText \"13\"", output);

			Session.StartFresh("Gameplay");
			Session.Run("frames 400");
			int basic = AimLineCircles();
			Random.InitState(13);
			Session.Run("click m_superButton/button", "frames 330");
			Assert.Contains("wedgeTitle \"Aim Line\"", Player.Program.Screen());
			Session.Run("frames 330");
			Assert.True(AimLineCircles() > basic + 5);
			EngineHost.Quit();
		}

		[Fact]
		public void AWonLevelIsReplayedFromTheMapWithItsStarsAndALockedOneOpensNothing()
		{
			// Level 1 won with 2 stars; the map opens the next level's popup first.
			string output = Session.Play("WorldMap", "1", Save("\"highestLevelCompletedIndex\": 1, \"levelResults\": { \"0\": { \"levelIndex\": 0, \"score\": 500, \"stars\": 2 } }"),
				"frames 300", "click LevelInfoPopup(Clone)/cancelButton", "frames 60", "click Level5", "frames 60", "screen", "scene",
				"click Level1", "frames 60", "screen", "click LevelInfoPopup(Clone)/confirmButton", "frames 120", "scene");
			string[] parts = output.Replace("\r", "").Split("\nWorldMap\n");
			Assert.DoesNotMatch("\n +LevelInfoPopup\\(Clone\\)\n", parts[0]);
			Assert.Contains("\"LEVEL 1\"", parts[1]);
			int popup = parts[1].IndexOf("LevelInfoPopup(Clone)");
			string stars = parts[1].Substring(popup, parts[1].IndexOf("levelParent", popup) - popup);
			Assert.Contains("star2", stars);
			Assert.DoesNotContain("star3", stars);
			Assert.Contains("\nGameplay\n", parts[1]);
		}

		[Fact]
		public void ACompletedMissionOpensItsRewardPopupAndTheRewardIsSaved()
		{
			// Missions open at level 10; the map's first-time popups were seen; mission 1 (3 missions done) is complete.
			string output = Session.Play("Title", "1", Save("\"highestLevelCompletedIndex\": 9, \"hasSeenFTUEForStarChest\": true, \"hasSeenFTUEForEventTab\": true, "
				+ "\"hasShownMegaSpinPopup\": true, \"hasSeenDailySpin\": true, \"WhenActiveMissionsExpire\": " + System.DateTime.Now.AddHours(6).Ticks + ", "
				+ "\"UserMissionSaveData\": [ { \"MissionId\": 1, \"Progress\": 3, \"RewardType\": 1, \"RewardQuantity\": 500, \"CollectedReward\": false } ]"),
				"frames 120", "click littlePlayButton", "frames 300", "click LevelInfoPopup(Clone)/cancelButton", "frames 60", "click m_openButton", "frames 300", "screen",
				"click RewardPopup(Clone)/chestButton", "frames 60");
			Assert.Matches("\n +RewardPopup\\(Clone\\)\n", output);
			string saved = File.ReadAllText(Path.Combine(Session.DataDir, "play", "saves", "save_local.json"));
			Assert.Contains("\"freeCoinsReceived\": 500", saved);
			Assert.DoesNotContain("\"MissionId\": 1,", saved);
		}
	
		// The collection popup's page of a world, on the given screen.
		static string Page(string screen, int world)
		{
			int page = screen.IndexOf("page" + world + "\n");
			return screen.Substring(page, screen.IndexOf(world < 3 ? "page" + (world + 1) : "center", page) - page);
		}

		[Fact]
		public void AWorldWithAllItsTreasuresIsCollectedOnceAndAnOpenedWorldShowsItsTitle()
		{
			// All four treasures of world 1 and one of world 2 found; the map opens the next level's popup first.
			string output = Session.Play("WorldMap", "1", Save("\"highestLevelCompletedIndex\": 30, \"hasShownCollectedTreasurePopup\": true, \"hasSeenFTUEForStarChest\": true, "
				+ "\"hasSeenFTUEForEventTab\": true, \"hasShownMegaSpinPopup\": true, \"hasShownVowelPopup\": true, \"hasShownSolvePopup\": true, \"hasSeenDailySpin\": true, "
				+ "\"treasuresEarned\": [ \"treasure_world1\", \"treasure_world1_2\", \"treasure_world1_3\", \"treasure_world1_4\", \"treasure_world2\" ]"),
				"frames 300", "click LevelInfoPopup(Clone)/cancelButton", "frames 60", "click collectionButton", "frames 60", "screen", "scene",
				"click page1/collectButton", "frames 60", "screen", "scene", "click RewardPopup(Clone)/chestButton", "frames 120", "click RewardPopup(Clone)/confirmButton", "frames 60", "screen");
			string[] parts = output.Replace("\r", "").Split("\nWorldMap\n");
			Assert.Contains("titleText \"World 1\"", Page(parts[0], 1));
			Assert.Contains("collectButton", Page(parts[0], 1));
			Assert.Contains("titleText \"World 2\"", Page(parts[0], 2));
			Assert.Contains("progressText \"1/4\"", Page(parts[0], 2));
			Assert.Contains("titleText \"????\"", Page(parts[0], 3));
			Assert.Matches("\n +RewardPopup\\(Clone\\)\n", parts[1]);
			Assert.DoesNotContain("collectButton", Page(parts[2], 1));
			Assert.Contains("completeGO", Page(parts[2], 1));
			string saved = File.ReadAllText(Path.Combine(Session.DataDir, "play", "saves", "save_local.json"));
			Assert.Matches("\"collectedTreasureReward\": \\[\\s*0\\s*\\]", saved);
			Assert.DoesNotContain("\"freeCoinsReceived\": 0,", saved);
		}
	
		[Fact]
		public void TheMultiRewardPopupListsItsRewardsAndTheCoinAndTreasurePopupsShowTheirAmounts()
		{
			// The game opened from a push whose deeplink gives coins, hearts and a vowel.
			Session.StartFresh("WorldMap");
			Object.FindObjectOfType<SwrveComponent>().SDK.PushNotificationListener.OnOpenedFromPushNotification(
				new System.Collections.Generic.Dictionary<string, object> { { "deeplink", "reward-{\"coins\":100,\"hearts\":2,\"Ingame_Vowel\":1}" } });
			Session.Run("frames 300", "click PushNotificationPopup(Clone)/acceptButton", "frames 60");
			string screen = Player.Program.Screen();
			Assert.Contains("m_text0 \"<color=#ffff00ff>+100</color> coins\"", screen);
			Assert.Contains("m_text1 \"<color=#ffff00ff>+2</color> Hearts\"", screen);
			Assert.Contains("m_text2 \"<color=#ffff00ff>+1</color> Buy A Vowel\"", screen);
			EngineHost.Quit();

			// The first win's free coins.
			string output = Session.Play("Gameplay", "1", new string[0], "frames 400", "drag 540 1000 212 1325", "frames 240", "drag 540 1000 610 1325", "frames 240",
				"drag 540 1000 938 1325", "frames 900", "screen");
			Assert.Contains("prizeLabelUI \"+1,000\"", output);

			// Level 10's treasure, won in four shots.
			output = Session.Play("WorldMap", "1", Save("\"highestLevelCompletedIndex\": 8, \"hasReceivedFreeCoins\": true, \"hasSeenFTUEForStarChest\": true, "
				+ "\"hasShownMegaSpinPopup\": true, \"hasSeenDailySpin\": true"), "frames 300", "click LevelInfoPopup(Clone)/confirmButton", "frames 400",
				"drag 540 1000 212 1325", "frames 240", "drag 540 1000 610 1325", "frames 240", "drag 540 1000 938 1325", "frames 240", "drag 540 1000 540 1325", "frames 900", "screen");
			Assert.Matches("TreasureRewardPopup\\(Clone\\)\\n(.*\\n)*? +prizeLabelUI \"[0-9]+\"", output);
		}
	}
}
