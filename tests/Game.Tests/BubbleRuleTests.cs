using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.ZallaVan;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The special bubbles' rules in the levels that hold them, and the level editor's brushes.
	public class BubbleRuleTests : System.IDisposable
	{
		// Level N as the world map hands it over: its index in the level configuration, then the
		// Gameplay scene.
		static void PlayLevel(int level)
		{
			BaseGameInitializer.SetLevelConfiguration("levelIndex", level - 1);
			Session.StartFresh("Gameplay");
			Session.Run("frames 400");
		}

		// The next test starts at the first level again.
		public void Dispose()
		{
			BaseGameInitializer.SetLevelConfiguration("levelIndex", 0);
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

		// A miss leaves the bubble as it was; a shot that touches it sets it off: it pops, and the
		// blasting ones pop the bubbles in their reach.
		[Theory]
		[InlineData(19, 5, 4, "SmokeBubble", 0)]
		[InlineData(22, 5, 4, "CatNipBubble", 10)]
		[InlineData(33, 4, 3, "PinataBubble", 0)]
		[InlineData(39, 5, 3, "VerticalStrikeBubble", 3)]
		[InlineData(43, 5, 4, "FireworkBubble", 5)]
		[InlineData(48, 5, 3, "RocketBubble", 3)]
		[InlineData(49, 5, 4, "SpeakerBubble", 1)]
		[InlineData(51, 1, 3, "WaterBalloonBubble", 5)]
		[InlineData(53, 5, 5, "WaveBlastBubble", 5)]
		public void ATouchedSpecialBubbleGoesOffAndAMissLeavesIt(int level, int col, int row, string name, int blasted)
		{
			PlayLevel(level);
			int shown = Count(Player.Program.Screen(), name);
			Assert.NotEqual(0, shown);
			Shoot(9, row);
			Assert.Equal(shown, Count(Player.Program.Screen(), name));
			int before = Bubbles();
			Shoot(col, row);
			Assert.True(Count(Player.Program.Screen(), name) < shown);
			Assert.True(Bubbles() <= before - blasted, "bubbles " + before + " -> " + Bubbles());
			EngineHost.Quit();
		}

		static int Bubbles()
		{
			return Object.FindObjectsOfType<BaseBubble>().Count(b => b.row >= 0 && !b.isPopped);
		}

		static int Count(string screen, string name)
		{
			return screen.Split('\n').Count(line => line.Trim() == name);
		}
	}
}
