using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;
using QuameVio.ZallaVan;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The special bubbles' rules in the levels that hold them, and the level editor's brushes.
	public class BubbleRuleTests
	{
		// Level N as the world map hands it over: its index in the level configuration, then the
		// Gameplay scene.
		static void PlayLevel(int level)
		{
			Session.StartFresh("Gameplay", () => BaseGameInitializer.SetLevelConfiguration("levelIndex", level - 1));
			Session.Run("frames 400");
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

		// Food, ingredient and arbitrary-letter bubbles pop with their colour group, each with its
		// own effect (food: its colour's pop effect; arbitrary letter: a letter the puzzle misses).
		[Theory]
		[InlineData(24, 1, 3, "FoodBubble")]
		[InlineData(26, 1, 5, "IngredientBubble")]
		[InlineData(45, 1, 3, "ArbitraryLetterBubble")]
		public void AColouredSpecialBubblePopsWithItsColourGroup(int level, int col, int row, string name)
		{
			PlayLevel(level);
			Assert.Equal(1, Count(Player.Program.Screen(), name));
			Assert.DoesNotContain("Exception", Shoot(col, row));
			Assert.Equal(0, Count(Player.Program.Screen(), name));
			EngineHost.Quit();
		}

		[Fact]
		public void APlusBubbleTouchedGivesThreeShots()
		{
			PlayLevel(54);
			int shots = Shots();
			Shoot(5, 3);
			Assert.Equal(shots - 1 + 3, Shots());
			Assert.Equal(0, Count(Player.Program.Screen(), "PlusBubble"));
			EngineHost.Quit();
		}

		static int Shots()
		{
			return int.Parse(Object.FindObjectOfType<BubbleCounterLabel>().GetComponentInChildren<Text>().text);
		}

		// At each turn's end: the morph bubble takes another colour, the moving steel slides on to
		// the next bubble, and the two letter swappers trade letters.
		[Fact]
		public void AtATurnsEndMorphChangesColourSteelMovesAndSwappersTradeLetters()
		{
			PlayLevel(29);
			BubbleColorMask colour = At<MorphBubble>(5, 5).bubbleColorMask;
			Shoot(9, 5);
			Assert.NotEqual(colour, At<MorphBubble>(5, 5).bubbleColorMask);
			EngineHost.Quit();

			PlayLevel(31);
			Assert.NotNull(At<MovingSteelBubble>(2, 4));
			Shoot(9, 4);
			Assert.Null(At<MovingSteelBubble>(2, 4));
			Assert.NotNull(At<MovingSteelBubble>(1, 4));
			EngineHost.Quit();

			PlayLevel(44);
			Assert.Equal(new[] { 'E', 'F' }, new[] { At<LetterSwapperBubble>(4, 5).letter, At<LetterSwapperBubble>(8, 5).letter }.Select(l => (char)l));
			Shoot(0, 5);
			Assert.Equal(new[] { 'F', 'E' }, new[] { At<LetterSwapperBubble>(4, 5).letter, At<LetterSwapperBubble>(8, 5).letter }.Select(l => (char)l));
			EngineHost.Quit();
		}

		// A retractable spike comes out at a turn's end and then no shot pops it; a vanishing bubble
		// goes (off to the back layer) at a turn's end.
		[Fact]
		public void AtATurnsEndASpikeComesOutAndAVanishingBubbleGoes()
		{
			PlayLevel(36);
			Shoot(9, 3);
			RetractableSpikeBubble spike = At<RetractableSpikeBubble>(1, 3);
			Assert.True(spike.isOn);
			Shoot(1, 3);
			Assert.False(spike.isPopped);
			EngineHost.Quit();

			PlayLevel(42);
			VanishingBubble vanishing = At<VanishingBubble>(1, 3);
			Assert.Equal(0, vanishing.layer);
			Shoot(9, 3);
			Assert.Equal(1, vanishing.layer);
			Assert.False(vanishing.GetComponent<Collider2D>().enabled);
			EngineHost.Quit();
		}

		// A kitty litter bubble takes the colour of a neighbour a shot pops; a two-hit block is
		// damaged by the first touch and popped by the second.
		[Fact]
		public void AKittyLitterTakesAPoppedNeighboursColourAndATwoHitBlockTakesTwoTouches()
		{
			PlayLevel(28);
			Assert.Equal(BubbleColorMask.None, At<KittyLitterBubble>(2, 4).bubbleColorMask);
			Shoot(1, 4);
			Assert.Equal(BubbleColorMask.Purple, At<KittyLitterBubble>(2, 4).bubbleColorMask);
			EngineHost.Quit();

			PlayLevel(37);
			TwoHitBlockBubble block = At<TwoHitBlockBubble>(5, 4);
			Shoot(4, 5);
			Assert.Equal(1, block.bubbleArt.GetComponent<Animator>().GetInteger("state"));
			Assert.False(block.isPopped);
			Shoot(5, 5);
			Assert.True(block.isPopped);
			EngineHost.Quit();
		}

		// The wildcard cloud and the multi-hit wildcard take the touching shot's colour; the
		// multi-hit one loses a life when its group pops and stays.
		[Fact]
		public void AWildcardCloudTakesTheShotsColourAndAMultiHitWildcardLosesALife()
		{
			PlayLevel(41);
			Shoot(5, 5);
			Assert.Equal(BubbleColorMask.Teal, At<WildcardCloudBubble>(5, 5).bubbleColorMask);
			EngineHost.Quit();

			PlayLevel(46);
			Assert.Equal(3, At<MultiHitWildcardBubble>(2, 4).LivesLeft);
			Shoot(2, 4);
			Assert.Equal(2, At<MultiHitWildcardBubble>(2, 4).LivesLeft);
			EngineHost.Quit();
		}

		// Each brush of the editor's palette, one a cell: the type brushes on empty cells, the
		// others over a blue bubble, and the letter-swapper panel's letter last.
		[Fact]
		public void EachEditorBrushPaintsItsBubbleOnTheBoard()
		{
			Session.StartFresh("LevelEditor");
			Session.Run("frames 60");
			var brushes = Player.Bubbles.SpecialBubbles().Select(special => special.Value.Name).Where(name => Object.FindObjectsOfType<BubblePaintable>().Any(p => p.name == name))
				.Select(name => new[] { "obstaclesPanel/" + name, name, "" }).ToList();
			foreach (string[] brush in new[] { "Cover CoverBubble", "Food FoodBubble", "Ingredient IngredientBubble", "Speaker SpeakerBubble", "MovingSteelright MovingSteelBubble",
				"MultiHitWildcard2 MultiHitWildcardBubble", "Smoke2 SmokeBubble", "RetractableSpikeOn RetractableSpikeBubble", "VanishingOff VanishingBubble",
				"ZallaVanVanishingOn ZallaVanVanishingBubble", "FireworkLeft FireworkBubble", "LetterA RandomLetterBubble", "LetterSwapperB LetterSwapperBubble" }.Select(b => b.Split(' ')))
				brushes.Add(new[] { (brush[0] == "LetterSwapperB" ? "letterSwapperPanel/" : "obstaclesPanel/") + brush[0], brush[1], "Blue" });
			Assert.Equal(33, brushes.Count);
			Board board = Object.FindObjectOfType<Board>();
			for (int i = 0; i < brushes.Count; i++)
			{
				VectorHex cell = VectorHex.FromColumnRowCoordinates(i % 11, 2 * (i / 11));
				Vector3 point = Camera.main.WorldToScreenPoint(board.GetWorldPosition(cell));
				string touch = "touch " + (int)point.x + " " + (int)point.y;
				if (brushes[i][2] != "") Session.Run("click obstaclesPanel/" + brushes[i][2], touch);
				if (brushes[i][1] == "LetterSwapperBubble") Session.Run("click letterSwapperTab", "frames 2");
				Session.Run("click " + brushes[i][0], touch, "frames 2");
				Assert.Contains(board.GetCells(cell), b => b.GetType().Name == brushes[i][1]);
			}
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
