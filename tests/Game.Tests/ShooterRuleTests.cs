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
		// The board's part of the screen.
		static string Board()
		{
			string screen = Player.Program.Screen();
			int start = screen.IndexOf("\nBoard(Clone)");
			return screen.Substring(start, screen.IndexOf("\nBubbleLauncher(Clone)", start) - start);
		}

		// Starts the given level (counted from 1) as the map would and waits for its first turn.
		static void StartLevel(int level)
		{
			Session.StartFresh("Gameplay", () => BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.levelIndexKey, level - 1));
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
	}
}
