using QuameVio.BubbleShooter;
using QuameVio.ZallaVan;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The shooter's rules in a level as the player plays it: swap, second chance, combo, the queue's
	// colours and segmented levels.
	public class ShooterRuleTests
	{
		// The part of a screen from one root object to the next one named.
		static string Section(string screen, string root, string next)
		{
			int start = screen.LastIndexOf("\n" + root);
			return screen.Substring(start, screen.IndexOf("\n" + next, start) - start);
		}

		static string Board()
		{
			return Section(Player.Program.Screen(), "Board(Clone)", "BubbleLauncher(Clone)");
		}

		// The score the HUD shows.
		static int Score()
		{
			return int.Parse(System.Text.RegularExpressions.Regex.Match(Player.Program.Screen(), "\n *score \"(\\d+)\"").Groups[1].Value);
		}

		// Starts the given level (counted from 1) as the map would and waits for its first turn.
		static void StartLevel(int level)
		{
			BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.levelIndexKey, level - 1);
			Session.StartFresh("Gameplay");
			Session.Run("frames 400");
		}

		static void Quit()
		{
			BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.levelIndexKey, 0);
			EngineHost.Quit();
		}

		// Shoots at the same spot at the left until the shots are used up (20 tries at most).
		static void ShootAll()
		{
			for (int i = 0; i < 20 && !Player.Program.Screen().Contains("countText \"0\""); i++)
			{
				Session.Run("drag 540 700 300 800", "frames 200");
			}
			Session.Run("frames 300");
		}

		[Fact]
		public void SwapPutsTheNextBubbleOnTheLauncherAndItsShotPopsWhereAimed()
		{
			Session.StartFresh("Gameplay");
			Session.Run("frames 400");
			Assert.Contains("Yellow", Board());
			// Level 1 queues Red, then Yellow: after the swap the Yellow one leaves the launcher towards
			// the right end of the yellow block.
			Session.Run("key Space", "frames 30", "drag 540 700 690 800", "frames 240");
			Assert.DoesNotContain("Yellow", Board());
			EngineHost.Quit();
		}

		[Fact]
		public void BoughtSecondChanceShotsFireUntilTheLevelIsLostAgain()
		{
			// Level 9: no tutorial step that enables input on its own.
			StartLevel(9);
			SaveService.instance.playerData.PurchaseCoins(900, "test", CoinEffector.OTHER);
			ShootAll();
			Session.Run("click SecondChancePopup(Clone)/m_addBubblesButton", "frames 120");
			Assert.DoesNotContain("SecondChancePopup(Clone)", Player.Program.Screen());
			Assert.Contains("countText \"5\"", Player.Program.Screen());
			ShootAll();
			Assert.Contains("SecondChancePopup(Clone)", Player.Program.Screen());
			Quit();
		}

		[Fact]
		public void PopsInConsecutiveTurnsRaiseTheComboAndItsScore()
		{
			Session.StartFresh("Gameplay");
			// Level 1: the red shot pops the red block (17 bubbles, 2 letters), then the yellow shot
			// the yellow block of the same size.
			Session.Run("frames 400", "drag 540 700 300 800", "frames 200");
			int first = Score();
			Session.Run("drag 540 700 600 800", "frames 200");
			Assert.Contains("comboCounter\n        numberText \"2\"", Player.Program.Screen());
			Assert.True(Score() - first > first, "turn scores " + first + ", " + (Score() - first));
			EngineHost.Quit();
		}

		[Fact]
		public void TheQueueOffersNoColourThatHasLeftTheBoard()
		{
			// Level 1, seed 1: red pops, yellow lands by the greens, and a green pops the greens while
			// the next shot queued is green too.
			string screen = Session.Play("Gameplay", "1", new string[0], "frames 400", "drag 540 700 300 800", "frames 200", "drag 540 700 900 800",
				"frames 200", "drag 540 700 800 800", "frames 200", "screen");
			Assert.DoesNotContain("Green", Section(screen, "Board(Clone)", "BubbleLauncher(Clone)"));
			Assert.DoesNotContain("Green", Section(screen, "BubbleLauncher(Clone)", "WordBoard(Clone)"));
		}
	}
}
