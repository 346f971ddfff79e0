/*
 * Plays word levels in process. PlayLevel starts fresh on the map, edits the save so the player
 * seems past the earlier levels and their introductions, quits to keep that, then starts again and
 * opens the level from the map. Solve builds the keyboard clicks for an answer.
 */
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.ZallaVan;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	// The word puzzle over the shooter: vowels, solving, running out of shots, and the other game modes.
	public class WordLevelJobTests
	{
		// A player past the first five levels (the vowels are open to them) starts a level from the map.
		public static PlayerData PlayLevel(int number)
		{
			Session.StartFresh("WorldMap");
			Session.Run("frames 30");
			// Past the introductions the map shows such a player once.
			PlayerData player = SaveService.instance.playerData;
			// number - 2 as the highest completed index leaves level number, counted from 1, as
			// the next to play: for 12 the index is 10, that is level 11 done.
			player.highestLevelCompletedIndex = number - 2;
			player.hasSeenFTUEForStarChest = player.hasSeenFTUEForEventTab = player.hasShownMegaSpinPopup = player.hasShownVowelPopup = player.hasSeenDailySpin = true;
			PlayerPrefs.SetInt("lastHighestCompletedLevelIndex", number - 2);
			// Quit then Start, not StartFresh, so the edited save and player prefs carry into the
			// run that opens the level from the map.
			EngineHost.Quit();
			Session.Start("WorldMap");
			Session.Run("frames 60", "click Level" + number, "frames 30", "click LevelInfoPopup(Clone)/confirmButton", "frames 400");
			return SaveService.instance.playerData;
		}

		static int Revealed(string letter)
		{
			// Counts the screen lines showing the letter as revealed, so a letter that appears
			// twice in the answer counts twice.
			return Player.Program.Screen().Split('\n').Count(l => l.Trim() == "letter \"" + letter + "\"");
		}

		[Fact]
		public void AVowelBoughtWithCoinsOrAStoredVowelIsRevealedAndRefusedWithoutCoins()
		{
			PlayerData player = PlayLevel(12); // PINE FOREST
			Session.Run("click m_vowelButton", "frames 30", "click buttonBuy2", "frames 30");
			Assert.Contains("ExpandingStorePopup(Clone)", Player.Program.Screen());
			Assert.Equal(0, Revealed("E"));
			// Before key X the buy opens the store popup and reveals nothing; after key X the same
			// buy goes through.
			Session.Run("click ExpandingStorePopup(Clone)/closeButton", "frames 30", "key X", "click buttonBuy2", "frames 200");
			Assert.Equal(int.MaxValue - 250, player.GetCoins());
			Assert.True(Revealed("E") > 0);

			// A vowel stored from a reward is taken before coins.
			player.ModifyTrackedBoosterQuantity(TrackedBoosterType.Ingame_Vowel, 1);
			Session.Run("click m_vowelButton", "frames 30", "click buttonBuy4", "frames 200");
			// The stored vowel is used up while the balance keeps its earlier value, so this
			// reveal cost no coins.
			Assert.Equal(0, player.GetTrackedBoosterQuantity(TrackedBoosterType.Ingame_Vowel));
			Assert.Equal(int.MaxValue - 250, player.GetCoins());
			Assert.True(Revealed("O") > 0);
			EngineHost.Quit();
		}

		public static string[] Solve(string answer)
		{
			// Non-letters are dropped, so "BUBBLE POP" becomes nine key clicks before the solve
			// button.
			return new[] { "click m_scaledSolveButton", "frames 60", "click SolveThePuzzlePopup(Clone)/confirmButton", "frames 120" }
				.Concat(answer.Where(char.IsLetter).Select(c => "click SolveThePuzzleKeyboard(Clone)/" + c)).Concat(new[] { "click solveButton", "frames 600" }).ToArray();
		}

		[Fact]
		public void SolvingWithAWrongAnswerGoesOnAndWithTheRightOneWins()
		{
			Session.StartFresh("Gameplay");
			Session.Run(new[] { "frames 400", "key X" }.Concat(Solve("BUBBLE POT")).ToArray());
			// The wrong answer shows only through the last solveEvent and the missing reward
			// popup; the level stays open for the second try.
			Assert.Equal(false, SdkJobTests.LastEvent("solveEvent")["isSuccess"]);
			Assert.DoesNotContain("PurchaseSuccessfulPopup(Clone)", Player.Program.Screen());
			Session.Run(Solve("BUBBLE POP"));
			Assert.Equal(true, SdkJobTests.LastEvent("solveEvent")["isSuccess"]);
			Session.Run("click PurchaseSuccessfulPopup(Clone)/confirmButton", "frames 300");
			Assert.Contains("WinPopup(Clone)", Player.Program.Screen());
			EngineHost.Quit();
		}

		[Fact]
		public void RunningOutOfShotsOffersASecondChanceThenLosesAndARetryWithoutHeartsOffersHearts()
		{
			Session.StartFresh("Gameplay");
			Session.Run("frames 400");
			// Shots into the empty corner pop nothing.
			for (int i = 0; i < 11; i++) Session.Run("drag 540 1000 150 1800", "frames 100");
			Session.Run("frames 300");
			Assert.Contains("SecondChancePopup(Clone)", Player.Program.Screen());
			Session.Run("click SecondChancePopup(Clone)/closeButton", "frames 300");
			Assert.Contains("LosePopup(Clone)", Player.Program.Screen());
			// Lives are set to zero after the lose popup appears, so its retry meets no hearts and
			// opens the heart store instead.
			SaveService.instance.playerData.life = 0;
			Session.Run("click LosePopup(Clone)/confirmButton", "frames 120");
			Assert.Contains("BuyHeartsPopup(Clone)", Player.Program.Screen());
			EngineHost.Quit();
		}

		[Fact]
		public void TheBonusScrollingAndTreasureHuntLevelsStartTheirOwnGames()
		{
			foreach (var level in new[] { (5, "bonusModeGamePrefab(Clone)"), (7, "scrollingGamePrefab(Clone)"), (10, "treasureHuntGamePrefab(Clone)") })
			{
				PlayLevel(level.Item1);
				Assert.Equal("Gameplay", SceneManager.GetActiveScene().name);
				Assert.Contains("\n" + level.Item2 + "\n", Player.Program.Screen());
				EngineHost.Quit();
			}
		}

		[Fact]
		public void AThreeStarTreasureHuntWinSavesTheTreasure()
		{
			PlayLevel(10); // HOT SOUP
			Session.Run(new[] { "key X" }.Concat(Solve("HOT SOUP")).Concat(new[] { "frames 600" }).ToArray());
			Assert.Equal(3, Object.FindObjectOfType<QuameVio.BubbleShooter.BubbleShooter>().stars);
			EngineHost.Quit();
			Assert.Contains("treasure_world1", System.IO.File.ReadAllText(System.IO.Path.Combine(Session.DataDir, "saves", "save_local.json")));
		}
	}
}
