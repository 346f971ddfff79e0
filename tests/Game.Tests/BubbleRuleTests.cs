using System.IO;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.ZallaVan;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The special bubbles' rules in the levels that hold them, and the level editor's brushes.
	public class BubbleRuleTests
	{
		// A player who has finished every level opens level N from the world map.
		static void PlayLevel(int level)
		{
			if (Directory.Exists(Session.DataDir)) Directory.Delete(Session.DataDir, true);
			Directory.CreateDirectory(Path.Combine(Session.DataDir, "saves"));
			File.WriteAllText(Path.Combine(Session.DataDir, "saves", "save_local.json"), "{ \"highestLevelCompletedIndex\": 59, \"highestLevelAttemptedIndex\": 59, " +
				"\"hasShownCollectedTreasurePopup\": true, \"hasShownMegaSpinPopup\": true, \"hasShownVowelPopup\": true, \"hasShownSolvePopup\": true, " +
				"\"unlockedDaily\": true, \"hasSeenDailySpin\": true, \"hasSeenFTUEForDaily\": true, \"nextDailySpin\": \"2099-01-01T00:00:00+00:00\", " +
				"\"hasSeenFTUEForStarChest\": true, \"hasSeenFTUEForEventTab\": true }");
			Session.Start("WorldMap");
			Session.Run("frames 200", "click Level" + level, "frames 60", "click LevelInfoPopup(Clone)/confirmButton", "frames 400");
		}

		// Fires at the board cell (col, row), then lets the shot land and the turn end; what the
		// game logged meanwhile.
		static string Shoot(int col, int row)
		{
			Vector3 cell = Object.FindObjectOfType<Board>().GetWorldPosition(VectorHex.FromColumnRowCoordinates(col, row));
			Vector3 point = Camera.main.WorldToScreenPoint(cell);
			return Session.Run("drag 540 1000 " + (int)point.x + " " + (int)point.y, "frames 300");
		}

		static T At<T>(int col, int row) where T : BaseBubble
		{
			return Object.FindObjectsOfType<T>().FirstOrDefault(b => b.col == col && b.row == row && !b.isPopped);
		}

		[Fact]
		public void AWildcardTakesTheShotsColourAndPopsWithItsGroup()
		{
			PlayLevel(14);
			Assert.Equal(4, Count(Player.Program.Screen(), "WildcardBubble"));
			Session.Run("key Space", "frames 30");
			Assert.DoesNotContain("Exception", Shoot(5, 5));
			Assert.Equal(2, Count(Player.Program.Screen(), "WildcardBubble"));
			EngineHost.Quit();
		}

		static int Count(string screen, string name)
		{
			return screen.Split('\n').Count(line => line.Trim() == name);
		}
	}
}
