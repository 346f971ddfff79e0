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
	}
}
