using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.ZallaVan;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// What the scenes and the data hold for the word board, the wheel's wedges, the map's popups and the treasures.
	public class SceneDataTests
	{
		// A player who has won the levels up to the given index, on the map.
		static void Progress(int highestLevelCompletedIndex, params LevelResult[] results)
		{
			Session.StartFresh("WorldMap");
			Session.Run("frames 30");
			SaveService.instance.playerData.highestLevelCompletedIndex = highestLevelCompletedIndex;
			foreach (LevelResult result in results) SaveService.instance.playerData.levelResults[result.levelIndex] = result;
			EngineHost.Quit();
			Session.Start("WorldMap");
			Session.Run("frames 120");
		}

		// The word board's rows and the tiles shown in them.
		static string WordBoardTiles()
		{
			string[] lines = Player.Program.Screen().Replace("\r", "").Split('\n');
			int board = System.Array.IndexOf(lines, "WordBoard(Clone)");
			return string.Join(" ", lines.Skip(board + 1).TakeWhile(l => l.StartsWith(" "))
				.Where(l => l.StartsWith("  row") || l.StartsWith("    tile")).Select(l => l.Trim()));
		}

		[Fact]
		public void APhraseSitsInTheRowsTheWordBoardReads()
		{
			Session.StartFresh("Gameplay");
			Session.Run("frames 300");
			Assert.Equal("row0 row1 tile14 tile15 tile16 tile17 tile18 tile19 tile21 tile22 tile23 row2 row3", WordBoardTiles());
			EngineHost.Quit();

			Progress(0);
			Session.Run("click Level2", "frames 60", "click LevelInfoPopup(Clone)/confirmButton", "frames 300");
			Assert.Equal("row0 row1 tile13 tile14 tile15 tile16 tile17 tile19 tile20 tile21 tile22 tile23 row2 row3", WordBoardTiles());
			BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.levelIndexKey, 0);
			EngineHost.Quit();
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
			// With seed 3 the super wheel lands on "+4 Bubbles", with seed 2 on "Aim Line".
			string output = Session.Play("Gameplay", "3", new string[0], "frames 400", "drag 540 1000 212 1325", "frames 240", "click m_superButton/button", "frames 330", "screen", "frames 330", "screen");
			Assert.Matches("wedgeTitle \"\\+4 Bubbles\"[\\s\\S]*countText \"8\"[\\s\\S]*countText \"12\"", output);

			System.Environment.SetEnvironmentVariable("GAME_SEED", "2");
			Session.StartFresh("Gameplay");
			System.Environment.SetEnvironmentVariable("GAME_SEED", null);
			Session.Run("frames 400");
			int basic = AimLineCircles();
			Session.Run("click m_superButton/button", "frames 330");
			Assert.Contains("wedgeTitle \"Aim Line\"", Player.Program.Screen());
			Session.Run("frames 330");
			Assert.True(AimLineCircles() > basic + 5);
			EngineHost.Quit();
		}
	
		[Fact]
		public void AWonLevelIsReplayedFromTheMapWithItsStarsAndALockedOneOpensNothing()
		{
			Progress(1, new LevelResult(0, 500, 2), new LevelResult(1, 900, 3));
			// The map opens the next level's popup first.
			Session.Run("frames 180", "click LevelInfoPopup(Clone)/cancelButton", "frames 60", "click Level5", "frames 60");
			Assert.DoesNotContain("LevelInfoPopup(Clone)", Player.Program.Screen());
			Session.Run("click Level1", "frames 60");
			string screen = Player.Program.Screen();
			Assert.Contains("\"LEVEL 1\"", screen);
			int popup = screen.IndexOf("LevelInfoPopup(Clone)");
			string stars = screen.Substring(popup, screen.IndexOf("levelParent", popup) - popup);
			Assert.Contains("star2", stars);
			Assert.DoesNotContain("star3", stars);
			Session.Run("click LevelInfoPopup(Clone)/confirmButton", "frames 120");
			Assert.Equal("Gameplay", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			EngineHost.Quit();
		}
	}
}
