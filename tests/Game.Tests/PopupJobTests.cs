/*
 * Checks the popup stack and the quit flow through the Player's Screen() text dump. A store opened
 * from the level info popup hides that popup and brings it back when the store closes, and
 * quitting a level asks for confirmation and costs a heart only once a shot has been fired.
 */
using QuameVio.ZallaVan;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	// Popups over popups, and the confirmation to leave a level.
	public class PopupJobTests
	{
		[Fact]
		public void AStorePopupStackedOverTheLevelInfoReturnsItWhenItCloses()
		{
			Session.StartFresh("WorldMap");
			// A fresh save has no coins, so pressing the booster's purchase button opens the store
			// over the level info popup.
			Session.Run("frames 60", "click Level1", "frames 30", "click boosterButton_Pregame_MegaSpin/m_purchaseButton", "frames 30");
			string screen = Player.Program.Screen();
			Assert.Contains("ExpandingStorePopup(Clone)", screen);
			Assert.DoesNotContain("LevelInfoPopup(Clone)", screen);
			Session.Run("click ExpandingStorePopup(Clone)/closeButton", "frames 30");
			screen = Player.Program.Screen();
			Assert.DoesNotContain("ExpandingStorePopup(Clone)", screen);
			Assert.Contains("LevelInfoPopup(Clone)", screen);
			EngineHost.Quit();
		}

		[Fact]
		public void QuittingALevelAfterAShotAsksToConfirmAndCostsAHeartButBeforeAnyShotNothing()
		{
			Session.StartFresh("Gameplay");
			// A single shot is fired before the player pauses and quits, so the confirmation that
			// warns of a lost heart is shown.
			Session.Run("frames 400", "drag 540 1000 212 1325", "frames 240", "click pauseButton", "frames 30", "click quitButton", "frames 30");
			Assert.Contains("ReturnToMapPopupLoseHeart(Clone)", Player.Program.Screen());
			Session.Run("click ReturnToMapPopupLoseHeart(Clone)/cancelButton", "frames 30");
			Assert.DoesNotContain("ReturnToMapPopupLoseHeart(Clone)", Player.Program.Screen());
			Session.Run("drag 540 1000 610 1325", "frames 240", "click pauseButton", "frames 30", "click quitButton", "frames 30",
				"click ReturnToMapPopupLoseHeart(Clone)/confirmButton", "frames 120");
			Assert.Equal("WorldMap", SceneManager.GetActiveScene().name);
			// The heart is taken on confirming, leaving the 4 shown on the map.
			Assert.Contains("lifeCount \"4\"", Player.Program.Screen());
			EngineHost.Quit();

			Session.Start("Gameplay");
			// The saved 4 lives carry over; with no shot fired, quit goes straight to the map and
			// costs no heart.
			Session.Run("frames 400", "click pauseButton", "frames 30", "click quitButton", "frames 120");
			Assert.Equal("WorldMap", SceneManager.GetActiveScene().name);
			Assert.Equal(4, SaveService.instance.playerData.life);
			EngineHost.Quit();
		}
	}
}
