/*
 * Each test runs one scene through the Player's commands and then checks the active scene name,
 * the Screen() text dump or objects found in the live scene. Some runs quit and start again with
 * Start to check what was saved, and the seeded free-consonant test runs in a separate process
 * through Session.Play with seed "1".
 */
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.ZallaVan;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The scenes as a player reaches them through the Player's commands.
	public class SceneTests
	{
		/// <summary>
		/// Name of the scene that is active now, used to see which scene a command led to.
		/// </summary>
		static string Scene()
		{
			return SceneManager.GetActiveScene().name;
		}

		/// <summary>
		/// Counts only the bubbles that have a parent transform; any without a parent are left out
		/// of the count.
		/// </summary>
		static int Bubbles()
		{
			return Object.FindObjectsOfType<ColoredBubble>().Count(b => b.transform.parent != null);
		}

		[Fact]
		public void TitlePlayButtonTakesANewPlayerIntoTheFirstLevel()
		{
			Session.StartFresh("Title");
			Session.Run("frames 120");
			Assert.Contains("littlePlayButton", Player.Program.Screen());
			Session.Run("click littlePlayButton", "frames 60");
			Assert.Equal("Gameplay", Scene());
			EngineHost.Quit();
		}

		[Fact]
		public void WorldMapLevelButtonOpensItsInfoAndStartsTheLevel()
		{
			Session.StartFresh("WorldMap");
			Session.Run("frames 120", "click Level1", "frames 60");
			Assert.Contains("\"LEVEL 1\"", Player.Program.Screen());
			Session.Run("click LevelInfoPopup(Clone)/confirmButton", "frames 120");
			Assert.Equal("Gameplay", Scene());
			EngineHost.Quit();
		}

		[Fact]
		public void SettingsPopupOpensAndClosesOnTheMap()
		{
			Session.StartFresh("WorldMap");
			Session.Run("frames 60", "click settingsButton", "frames 30");
			Assert.Contains("SettingsPopup(Clone)", Player.Program.Screen());
			Session.Run("click SettingsPopup(Clone)/closeButton", "frames 30");
			Assert.DoesNotContain("SettingsPopup(Clone)", Player.Program.Screen());
			EngineHost.Quit();
		}

		[Fact]
		public void AShotPopsAColourGroupAndCountsDown()
		{
			Session.StartFresh("Gameplay");
			Session.Run("frames 400");
			int before = Bubbles();
			string shots = Object.FindObjectOfType<BubbleCounterLabel>().GetComponentInChildren<Text>().text;
			Session.Run("drag 540 1000 212 1325", "frames 240");
			// A popped group must be larger than 2 bubbles: e.g. 40 bubbles before a shot must
			// drop to 37 or fewer.
			Assert.True(Bubbles() < before - 2, "bubbles " + before + " -> " + Bubbles());
			Assert.Equal(int.Parse(shots) - 1, int.Parse(Object.FindObjectOfType<BubbleCounterLabel>().GetComponentInChildren<Text>().text));
			EngineHost.Quit();
		}

		[Fact]
		public void LevelEditorPaintsTheChosenBubble()
		{
			Session.StartFresh("LevelEditor");
			Session.Run("frames 60");
			int before = Bubbles();
			// After picking Blue in the obstacles panel, a touch on the board must add exactly one
			// bubble.
			Session.Run("click obstaclesPanel/Blue", "touch 540 992", "frames 10");
			Assert.Equal(before + 1, Bubbles());
			EngineHost.Quit();
		}

		[Fact]
		public void MinimapPrizeWindowOpensOnItsButtonAndClosesOnATapOutside()
		{
			Session.StartFresh("Minimap");
			Session.Run("frames 60");
			QuameVio.Minimap.PrizeWindowViewModel prizes = Object.FindObjectOfType<QuameVio.Minimap.PrizeWindowViewModel>();
			Session.Run("click PrizeButton", "frames 2");
			Assert.True(prizes.IsPrizeWindowVisible);
			// A touch at (5, 5) lands outside the prize window, so the window should close.
			Session.Run("touch 5 5", "frames 2");
			Assert.False(prizes.IsPrizeWindowVisible);
			EngineHost.Quit();
		}

		[Fact]
		public void WinningTheFirstLevelShowsTheWinPopupAndIsSavedForTheNextStart()
		{
			Session.StartFresh("Gameplay");
			// Three shots win level 1. The first win's coin popup has to be confirmed before the
			// WinPopup shows.
			Session.Run("frames 400", "drag 540 1000 212 1325", "frames 240", "drag 540 1000 610 1325", "frames 240", "drag 540 1000 938 1325", "frames 900",
				"click PurchaseSuccessfulPopup(Clone)/confirmButton", "frames 300");
			Assert.Contains("WinPopup(Clone)", Player.Program.Screen());
			Session.Run("click WinPopup(Clone)/confirmButton", "frames 300");
			Assert.Equal("WorldMap", Scene());
			EngineHost.Quit();

			Session.Start("WorldMap");
			Session.Run("frames 60");
			// The restart reads highestLevelCompletedIndex from the save; 0 means level 1, which
			// is 0-based.
			Assert.Equal(0, SaveService.instance.playerData.highestLevelCompletedIndex);
			EngineHost.Quit();
		}

		[Fact]
		public void AFreeConsonantFromTheSuperWheelRevealsTheGuessedLetter()
		{
			// With this seed the super wheel lands on a free consonant.
			string output = Session.Play("Gameplay", "1", new string[0], "frames 400", "drag 540 1000 212 1325", "frames 240", "click m_superButton/button", "frames 660",
				"click GuessALetterKeyboard(Clone)/L", "frames 310", "screen");
			// A correct guess of L shows the correct-letter state in the output of the separate
			// process.
			Assert.Contains("guessed_letter_correct", output);
		}

		[Fact]
		public void TheFirstLevelTutorialShowsItsHintUntilTheFirstShot()
		{
			Session.StartFresh("Gameplay");
			Session.Run("frames 330");
			// The hint is present after 330 frames and gone 60 frames after the first shot.
			Assert.Contains("TapToThrowHint(Clone)", Player.Program.Screen());
			Session.Run("drag 540 1000 212 1325", "frames 60");
			Assert.DoesNotContain("TapToThrowHint(Clone)", Player.Program.Screen());
			EngineHost.Quit();
		}
	}
}
