using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The shooter of the first level: aiming, bank shots and the colours of the next shots.
	public class ShooterJobTests
	{
		static string Shots()
		{
			return Object.FindObjectOfType<BubbleCounterLabel>().GetComponentInChildren<Text>().text;
		}

		[Fact]
		public void ABankShotLandsWhereItsPathEndsAndAShotBelowTheAimingLineFiresNothing()
		{
			Session.StartFresh("Gameplay");
			Session.Run("frames 400");
			BubbleQueue queue = Object.FindObjectOfType<BubbleQueue>();
			Board board = Object.FindObjectOfType<Board>();
			IBubble first = queue.activeBubble;
			string shots = Shots();
			Session.Run("drag 540 1000 100 600", "frames 60");
			Assert.Same(first, queue.activeBubble);
			Assert.Equal(shots, Shots());

			Vector3 from = first.gameObject.transform.position;
			List<Vector2> path;
			Assert.True(Object.FindObjectOfType<BubbleLauncher>().GetTrajectory(from, Camera.main.ScreenToWorldPoint(new Vector3(100, 900)) - from, false, out path));
			Assert.Equal(3, path.Count);
			Assert.True(path[1].x < path[0].x && path[2].x > path[1].x, "the path bounces off the left wall");
			VectorHex expected;
			board.GetNearestAvailableIndexFromWorldPoint(path[2], out expected);
			var landed = new List<VectorHex>();
			board.BubbleAddedEvent += b => landed.Add(b.Position);
			Session.Run("drag 540 1000 100 900", "frames 60");
			Assert.Equal(new[] { expected }, landed);
			EngineHost.Quit();
		}

		[Fact]
		public void TheAimDotsFollowAPathWhoseEndAloneMovesAndAPathShorterThanEveryDot()
		{
			Session.StartFresh("Gameplay");
			Session.Run("frames 400");
			AimLine aimLine = Object.FindObjectOfType<AimLine>();
			// The pointer rests above the launcher, unpressed: the launcher leaves the line as it is drawn.
			InputFeed.PointerMove(new Vector2(540, 1000));
			// A bank shot whose second leg turns from up-right to straight up; the drawn line ends one unit short.
			aimLine.SetWorldSpacePoints(new[] { new Vector2(0f, -5f), new Vector2(-4f, 0f), new Vector2(-2f, 4f) });
			Session.Run("frames 30");
			aimLine.SetWorldSpacePoints(new[] { new Vector2(0f, -5f), new Vector2(-4f, 0f), new Vector2(-4f, 4f) });
			Session.Run("frames 30");
			AimLineCircle[] dots = Object.FindObjectsOfType<AimLineCircle>();
			Assert.Contains(dots, d => d.transform.position.y > 2.5f);
			Assert.All(dots.Where(d => d.transform.position.y > 0.01f), d => Assert.Equal(-4f, d.transform.position.x, 3));
			// Aimed at a bubble right before the launcher, the drawn line has no length.
			aimLine.SetWorldSpacePoints(new[] { new Vector2(0f, -5f), new Vector2(0f, -4f) });
			Assert.DoesNotContain("Exception", Session.Run("frames 3"));
			EngineHost.Quit();
		}

		[Fact]
		public void TheNextColoursFollowTheLevelScriptThenNeverThreeAlikeAndOnlyColoursOnTheBoard()
		{
			Session.StartFresh("Gameplay");
			Session.Run("frames 400");
			BubbleQueue queue = Object.FindObjectOfType<BubbleQueue>();
			Board board = Object.FindObjectOfType<Board>();
			var colours = queue.bubbles.Select(b => b.bubbleColorMask).ToList();
			var onBoard = new List<BubbleColorMask>();
			queue.BubbleAddedEvent += b => { colours.Add(b.bubbleColorMask); onBoard.Add(board.GetBubbleColorsOnBoard()); };
			// The first shot banks off the left wall into the red band, which pops whole.
			Session.Run("drag 540 1000 100 900", "frames 100");
			for (int i = 0; i < 7; i++) Session.Run("drag 540 1000 150 1800", "frames 100");
			Assert.Equal(new FlatBuffersLoader().LoadFromResources("level_1").startingBubbles, colours.Take(3));
			Assert.True(colours.Count >= 8, string.Join(",", colours));
			for (int i = 2; i < colours.Count; i++)
				Assert.False(colours[i] == colours[i - 1] && colours[i] == colours[i - 2], string.Join(",", colours));
			for (int i = 0; i < onBoard.Count; i++)
				Assert.True((onBoard[i] & colours[i + 2]) != 0, colours[i + 2] + " not on the board: " + onBoard[i]);
			Assert.DoesNotContain(BubbleColorMask.Red, colours.Skip(3));
			EngineHost.Quit();
		}
	}
}
