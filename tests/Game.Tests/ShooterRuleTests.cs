using System.Text.RegularExpressions;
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
		// The part of a screen that shows a root object and what is under it.
		static string Section(string screen, string root)
		{
			string part = screen.Substring(screen.LastIndexOf("\n" + root + "\n") + 1);
			Match next = Regex.Match(part, "\n\\S");
			return next.Success ? part.Substring(0, next.Index) : part;
		}

		static string Board()
		{
			return Section(Player.Program.Screen(), "Board(Clone)");
		}

		// The score the HUD shows.
		static int Score()
		{
			return int.Parse(Regex.Match(Player.Program.Screen(), "\n *score \"(\\d+)\"").Groups[1].Value);
		}

		// Starts the given level (counted from 1) as the map would and waits for its first turn.
		static void StartLevel(int level)
		{
			Session.StartFresh("Gameplay", () => BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.levelIndexKey, level - 1));
			Session.Run("frames 400");
		}

		static void Quit()
		{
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

		// The bubble a shot of this colour aims at: a letter of the puzzle of its colour, else the
		// lowest bubble of its colour.
		static IBubble Target(ZallaVanBubbleShooter shooter, IBubble shot)
		{
			IBubble target = null;
			foreach (IBubble bubble in shooter.board.cells)
			{
				LetterBubble letter = bubble as LetterBubble;
				if (bubble.bubbleColorMask == shot.bubbleColorMask && (target == null || (letter != null && !letter.wrongLetter) || (!(target is LetterBubble) && bubble.row > target.row)))
				{
					target = bubble;
				}
			}
			return target;
		}

		// Swaps when only the next shot's colour has a letter, then aims the shot on the launcher at
		// its target.
		static void ShootAtItsColour(ZallaVanBubbleShooter shooter)
		{
			IBubble[] queue = shooter.bubbleQueue.bubbles;
			if (queue.Length > 1 && !(Target(shooter, queue[0]) is LetterBubble) && Target(shooter, queue[1]) is LetterBubble)
			{
				Session.Run("key Space", "frames 30");
			}
			IBubble target = Target(shooter, shooter.bubbleQueue.activeBubble);
			// The same direction, released high enough for the launcher to aim (40% of the screen).
			Vector3 from = Camera.main.WorldToScreenPoint(shooter.bubbleQueue.activeBubble.gameObject.transform.position);
			Vector3 to = Camera.main.WorldToScreenPoint(target.gameObject.transform.position);
			Vector3 aim = from + (to - from) * Mathf.Max(1f, (800f - from.y) / (to.y - from.y));
			Session.Run("drag 540 700 " + (int)aim.x + " " + (int)aim.y);
			for (int i = 0; i < 20 && !shooter.isGameOver; i++)
			{
				Session.Run("frames 10");
			}
		}

		// How many bubbles the board shows.
		static int BubblesShown()
		{
			return Regex.Matches(Board(), "(?m)^    \\w+Bubble$").Count;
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
			Assert.DoesNotContain("Green", Section(screen, "Board(Clone)"));
			Assert.DoesNotContain("Green", Section(screen, "BubbleLauncher(Clone)"));
		}

		[Fact]
		public void ASegmentedLevelPlaysItsSecondSegmentAndIsWonOnlyAfterIt()
		{
			// Level 20: R, O, A, D in the 10 bottom rows, then T, I, P in the 4 rows above them.
			StartLevel(20);
			ZallaVanBubbleShooter shooter = Object.FindObjectOfType<ZallaVanBubbleShooter>();
			Assert.Equal(shooter.board.GetSize(), BubblesShown());
			for (int i = 0; i < 10 && shooter.currentSegmentIndex == 0; i++)
			{
				ShootAtItsColour(shooter);
			}
			Assert.False(shooter.isGameOver);
			Assert.Contains("letter \"D\"", Section(Player.Program.Screen(), "WordBoard(Clone)"));
			Assert.Contains("letterText \"T\"", Board());
			Assert.Contains("letterText \"I\"", Board());
			Assert.Contains("letterText \"P\"", Board());
			Assert.Equal(shooter.board.GetSize(), BubblesShown());
			for (int i = 0; i < 10 && !shooter.isGameOver; i++)
			{
				ShootAtItsColour(shooter);
			}
			// Won: the answer's last letters are shown (the test ends before the win's popups).
			for (int i = 0; i < 20 && shooter.wordBoard.isRevealingLetters; i++)
			{
				Session.Run("frames 10");
			}
			Assert.True(shooter.isGameOver);
			string answer = Section(Player.Program.Screen(), "WordBoard(Clone)");
			Assert.Contains("letter \"T\"", answer);
			Assert.Contains("letter \"I\"", answer);
			Assert.Contains("letter \"P\"", answer);
			Quit();
		}
	}
}
