/*
 * Each test drives the game with Session's text commands ("frames N" advances N frames, "click
 * path" presses the named object, "drag x1 y1 x2 y2" aims and shoots), then asserts on the live
 * SaveService.instance.playerData, the active scene, the Player's Screen() text dump or the last
 * analytics event from SdkJobTests.LastEvent. Fields written straight into playerData replace the
 * play that would earn them. Tests that quit and then call Start rather than StartFresh check what
 * the first run saved, and they fetch playerData again after the restart. Every run ends with
 * EngineHost.Quit.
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
	// The map and what a player does around the levels: the title's Play, hearts, boosters, the wheel,
	// missions, the star chest and the settings.
	public class MapJobTests
	{
		[Fact]
		public void AReturningPlayersPlayOpensTheMap()
		{
			Session.StartFresh("Title");
			Session.Run("frames 120");
			// With level 1 marked as won (the index is 0-based), Play is expected to open the map,
			// while a new player's Play goes into the first level.
			SaveService.instance.playerData.highestLevelCompletedIndex = 0;
			Session.Run("click littlePlayButton", "frames 60");
			Assert.Equal("WorldMap", SceneManager.GetActiveScene().name);
			EngineHost.Quit();
		}

		[Fact]
		public void HeartsAreBoughtWithCoinsAndRefusedWhenTheCoinsAreShort()
		{
			Session.StartFresh("WorldMap");
			Session.Run("frames 60");
			PlayerData player = SaveService.instance.playerData;
			player.life = 2;
			// With 2 lives and no coins, confirming the heart purchase opens the store instead,
			// and life stays at 2.
			Session.Run("frames 2", "click lifeHud/plusButton", "frames 30", "click BuyHeartsPopup(Clone)/confirmButton", "frames 30");
			Assert.Contains("ExpandingStorePopup(Clone)", Player.Program.Screen());
			Assert.Equal(2, player.life);
			Session.Run("click ExpandingStorePopup(Clone)/closeButton", "frames 30");
			// Closing the store leaves BuyHeartsPopup open, so its confirm button can be pressed
			// again without reopening it.
			player.PurchaseCoins(1000, "test", CoinEffector.OTHER);
			Session.Run("click BuyHeartsPopup(Clone)/confirmButton", "frames 30");
			// One purchase fills lives up to HEART_LIMIT from 2 and charges HEART_COST once from
			// the 1000 coins.
			Assert.Equal(GameConstants.ints["HEART_LIMIT"], player.life);
			Assert.Equal(1000 - GameConstants.ints["HEART_COST"], player.GetCoins());
			Assert.Contains("lifeCount \"" + player.life + "\"", Player.Program.Screen());
			EngineHost.Quit();
		}

		[Fact]
		public void ABoosterChosenInTheLevelInfoIsPaidRefundedWhenToggledOffAndTakenIntoTheLevel()
		{
			Session.StartFresh("WorldMap");
			Session.Run("frames 60");
			PlayerData player = SaveService.instance.playerData;
			player.PurchaseCoins(1000, "test", CoinEffector.OTHER);
			// The booster costs 300: buying takes 1000 to 700, toggling it off refunds back to
			// 1000 and shows the 300 price again, and toggling it on charges 700 again before the
			// level starts.
			Session.Run("click Level1", "frames 30", "click boosterButton_Pregame_PlusBubbles/m_purchaseButton", "frames 30");
			Assert.Equal(700, player.GetCoins());
			Session.Run("click boosterButton_Pregame_PlusBubbles/m_selectionButton", "frames 30");
			Assert.Equal(1000, player.GetCoins());
			Assert.Contains("m_selectionButton (off)\n          m_purchaseButton <button>\n            m_costText \"300\"", Player.Program.Screen());
			Session.Run("click boosterButton_Pregame_PlusBubbles/m_selectionButton", "frames 30", "click LevelInfoPopup(Clone)/confirmButton", "frames 400");
			Assert.Equal(700, player.GetCoins());
			Assert.Equal("Gameplay", SceneManager.GetActiveScene().name);
			// The level's 9 shots and the booster's extra ones.
			Assert.Equal("11", Object.FindObjectOfType<BubbleCounterLabel>().GetComponentInChildren<Text>().text);
			EngineHost.Quit();
		}

		[Fact]
		public void SettingsSoundMusicAndBuddyAreSavedAndAppliedAtTheNextStart()
		{
			Session.StartFresh("WorldMap");
			// Two clicks on sfxToggle leave sound as it was, so sfxVolume stays 1, while single
			// clicks change music and the buddy. The toggle text that follows reads "(off)" for
			// the unchanged sound and "(on)" for the muted music.
			Session.Run("frames 60", "click settingsButton", "frames 30", "click sfxToggle", "click sfxToggle", "click bgmToggle", "click catToggle",
				"click SettingsPopup(Clone)/closeButton", "frames 30");
			EngineHost.Quit();

			Session.Start("WorldMap");
			Session.Run("frames 60");
			Assert.Equal(1f, AudioManager.instance.sfxVolume);
			Assert.Equal(0f, AudioManager.instance.bgmVolume);
			Session.Run("click settingsButton", "frames 30");
			string screen = Player.Program.Screen();
			Assert.Contains("sfxToggle (off)", screen);
			Assert.Contains("bgmToggle (on)", screen);
			Assert.Contains("catToggle (on)", screen);
			// The cat toggle is kept in the save as isUsingStella.
			Assert.True(SaveService.instance.playerData.playerPrefs.isUsingStella);
			EngineHost.Quit();
		}

		[Fact]
		public void TheDailyWheelsFreeSpinGrantsItsWedgeAndTheNextSpinsThatDayCostCoinsOrAGoldenSpin()
		{
			Session.StartFresh("WorldMap");
			Session.Run("frames 30");
			// A player to whom the wheel has been shown, past its introduction.
			PlayerData player = SaveService.instance.playerData;
			// These fields only take effect from the save, so the run quits and starts again to
			// open the map with the wheel popup shown.
			player.highestLevelCompletedIndex = 2;
			player.unlockedDaily = player.hasSeenFTUEForDaily = player.hasSeenFTUEForStarChest = player.hasSeenFTUEForEventTab = true;
			EngineHost.Quit();

			Session.Start("WorldMap");
			Session.Run("frames 60");
			player = SaveService.instance.playerData;
			Assert.Contains("DailyGiftWheelPopup(Clone)", Player.Program.Screen());
			// A fresh save has no coins, so after a coin wedge the balance equals itemAmount; the
			// free spin also pushes nextDailySpin about a day ahead.
			Session.Run("click spinButton", "frames 900");
			var spin = SdkJobTests.LastEvent("spinEvent");
			Assert.Equal("MAP", spin["spinType"].ToString());
			Assert.Equal("COINS", spin["itemName"]);
			Assert.Equal(spin["itemAmount"], player.GetCoins());
			Assert.True(player.nextDailySpin > System.DateTimeOffset.Now.AddHours(23));

			// The same day, once the prize is confirmed and the wheel closed and opened again: it is gold and its spin costs coins.
			int coins = player.GetCoins();
			// The same command list is run twice: first for a spin paid in coins, then for one
			// paid with a golden spin.
			string[] reopenAndSpinGold = { "click PurchaseSuccessfulPopup(Clone)/confirmButton", "frames 60", "click DailyGiftWheelPopup(Clone)/closeButton", "frames 60",
				"click wheelSpinButton", "frames 60", "click spinButtonGold", "frames 900" };
			// A prize that is not coins counts as 0, so the balance check holds whichever wedge
			// the spin lands on.
			static int CoinsWon(System.Collections.Generic.Dictionary<string, object> spin) => spin["itemName"].Equals("COINS") ? (int)spin["itemAmount"] : 0;
			Session.Run(reopenAndSpinGold);
			spin = SdkJobTests.LastEvent("spinEvent");
			Assert.Equal("MAP_PAID", spin["spinType"].ToString());
			// Example: with 500 coins and a 200-coin win the expected balance is 500 + 200 −
			// DAILYSPIN_SINGLE_BUTTON_COST.
			coins += CoinsWon(spin) - GameConstants.ints["DAILYSPIN_SINGLE_BUTTON_COST"];
			Assert.Equal(coins, player.GetCoins());

			// With a golden spin (as a reward gives it) the next one takes it instead of coins.
			player.ModifyTrackedBoosterQuantity(TrackedBoosterType.Golden_Spins, 1);
			Session.Run(reopenAndSpinGold);
			spin = SdkJobTests.LastEvent("spinEvent");
			// The golden spin is used up in place of the coin cost, so only the winnings are
			// added.
			Assert.Equal(0, player.GetTrackedBoosterQuantity(TrackedBoosterType.Golden_Spins));
			Assert.Equal(coins + CoinsWon(spin), player.GetCoins());
			EngineHost.Quit();
		}

		[Fact]
		public void MissionsCountProgressFromPlayAndASlotIsSwappedOnceADay()
		{
			PlayerData player = WordLevelJobTests.PlayLevel(13);
			int progress = player.UserMissionSaveData.Sum(m => m.Progress);
			// Two shots into the level should add to at least one mission's progress.
			Session.Run("drag 540 1000 212 1325", "frames 240", "drag 540 1000 610 1325", "frames 240");
			Assert.True(player.UserMissionSaveData.Sum(m => m.Progress) > progress);
			EngineHost.Quit();

			Session.Start("WorldMap");
			Session.Run("frames 60");
			player = SaveService.instance.playerData;
			// The slot's mission id is noted before the swap; the swap must replace it, and the
			// swap button must be gone afterwards because only one swap is allowed per day.
			int first = player.UserMissionSaveData[0].MissionId;
			Assert.Contains("m_swapButton", Player.Program.Screen());
			Session.Run("click m_swapButton", "frames 120");
			Assert.NotEqual(first, player.UserMissionSaveData[0].MissionId);
			Assert.DoesNotContain("m_swapButton", Player.Program.Screen());
			EngineHost.Quit();
		}

		[Fact]
		public void AWinFillsTheStarChestWhichOpensItsReward()
		{
			PlayerData player = WordLevelJobTests.PlayLevel(13);
			// Stars of earlier wins: one short of the chest.
			player.currentStarCountForChest = GameConstants.ints["STARCHEST_UNLOCK_QUANTITY"] - 1;
			// The win adds at least one star to a count set one below STARCHEST_UNLOCK_QUANTITY,
			// so the chest opens, the count goes back to 0 and one chest is recorded.
			Session.Run(new[] { "key X" }.Concat(WordLevelJobTests.Solve("ROCK BAND")).Concat(new[] { "frames 600", "click PurchaseSuccessfulPopup(Clone)/confirmButton", "frames 300",
				"click WinPopup(Clone)/confirmButton", "frames 900" }).ToArray());
			player = SaveService.instance.playerData;
			Assert.Contains("StarRewardChestPopup(Clone)", Player.Program.Screen());
			Assert.Equal(1, player.totalCollectedStarChests);
			Assert.Equal(0, player.currentStarCountForChest);
			Assert.True((int)SdkJobTests.LastEvent("starChest")["amount"] > 0);
			EngineHost.Quit();
		}
	}
}
