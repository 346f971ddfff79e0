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
	}
}
