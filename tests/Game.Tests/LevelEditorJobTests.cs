using System.IO;
using System.Linq;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	// The level editor: the level it opens, its keys, its tools and the tuning panel.
	public class LevelEditorJobTests
	{
		static int Bubbles()
		{
			return Object.FindObjectsOfType<ColoredBubble>().Count(b => b.transform.parent != null);
		}

		// The editor as it starts again after level_2 was the last one opened.
		static void StartOnLevel2()
		{
			Session.StartFresh("LevelEditor");
			EngineHost.Quit();
			File.WriteAllText(Path.Combine(Session.DataDir, "playerprefs.json"), "{\"lastLoadedLevelKey\": \"level_2\"}");
			Session.Start("LevelEditor");
			Session.Run("frames 60");
		}

		[Fact]
		public void ItOpensTheLastLevelRHidesTheGridAndPTestPlaysItUntilPauseReturns()
		{
			StartOnLevel2();
			string screen = Player.Program.Screen();
			Assert.Contains("levelName \"level_2\"", screen);
			Assert.Equal(55, Bubbles());
			Assert.Contains("GridCircle", screen);
			Session.Run("key R");
			Assert.DoesNotContain("GridCircle", Player.Program.Screen());

			Session.Run("key P", "frames 300");
			Assert.Equal("Gameplay", SceneManager.GetActiveScene().name);
			Assert.Equal(55, Bubbles());
			Session.Run("click pauseButton", "frames 60");
			Assert.Equal("LevelEditor", SceneManager.GetActiveScene().name);
			EngineHost.Quit();
		}

		// The colours of a row's first three cells on the editor's board ("-" for an empty cell).
		static string Row(int row)
		{
			IBoard board = Object.FindObjectOfType<QuameVio.ZallaVan.LevelEditor.ZallaVanLevelEditor>().board;
			return string.Join(" ", Enumerable.Range(0, 3).Select(col => board.GetCell(col, row) == null ? "-" : board.GetCell(col, row).bubbleColorMask.ToString()));
		}

		[Fact]
		public void TheSelectionToolCopiesRotatesFlipsAndPastesWithAndWithoutEmptyCells()
		{
			Session.StartFresh("LevelEditor");
			// Red on row 2; blue, an empty cell and green on row 0, selected with a drag.
			Session.Run("frames 30", "click Red", "touch 71 830", "touch 165 830", "touch 259 830",
				"click Blue", "touch 71 992", "click Green", "touch 259 992", "key L", "drag 30 1030 300 960");
			// Three turns of 60 degrees reverse the row; the paste keeps the red under the empty cell.
			Session.Run("key A", "key A", "click mRotateClockwiseButton", "touch 71 830");
			Assert.Equal("GREEN BUBBLE_COLOR_RED BLUE", Row(2));
			// A flip turns it back, and with empty cells pasted the red goes.
			Session.Run("key D", "click mNegSpaceToggle", "touch 71 830");
			Assert.Equal("BLUE - GREEN", Row(2));
			EngineHost.Quit();
		}

		[Fact]
		public void QGivesTheRandomBubblesAColourByTheirRandomizersWeights()
		{
			// Random A's weights leave only green; two bubbles painted with it show its label until Q.
			Session.StartFresh("LevelEditor");
			Session.Run("frames 30", "click randomsPanelTab", "type RandomA/Blue 0", "type RandomA/Red 0", "type RandomA/Yellow 0",
				"click RandomA", "touch 71 992", "touch 165 992");
			Assert.Contains("randomBubbleText \"A\"", Player.Program.Screen());
			Session.Run("key Q");
			Assert.DoesNotContain("randomBubbleText \"A\"", Player.Program.Screen());
			Assert.Equal("GREEN GREEN -", Row(0));
			EngineHost.Quit();
		}
	}
}
