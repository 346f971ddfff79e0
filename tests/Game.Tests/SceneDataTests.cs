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
		static void Progress(int highestLevelCompletedIndex)
		{
			Session.StartFresh("WorldMap");
			Session.Run("frames 30");
			SaveService.instance.playerData.highestLevelCompletedIndex = highestLevelCompletedIndex;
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
	}
}
