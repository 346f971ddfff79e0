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
		// A player past the first five levels (the vowels are open to them) starts the level of this index.
		static PlayerData PlayLevel(int levelIndex)
		{
			Session.StartFresh("WorldMap");
			Session.Run("frames 30");
			SaveService.instance.playerData.highestLevelCompletedIndex = levelIndex - 1;
			EngineHost.Quit();
			BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.levelIndexKey, levelIndex);
			Session.Start("Gameplay");
			BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.levelIndexKey, 0);
			Session.Run("frames 400");
			return SaveService.instance.playerData;
		}

		static int Revealed(string letter)
		{
			return Player.Program.Screen().Split('\n').Count(l => l.Trim() == "letter \"" + letter + "\"");
		}

		[Fact]
		public void AVowelBoughtWithCoinsOrAStoredVowelIsRevealedAndRefusedWithoutCoins()
		{
			PlayerData player = PlayLevel(11); // PINE FOREST
			Session.Run("click m_vowelButton", "frames 30", "click buttonBuy2", "frames 30");
			Assert.Contains("ExpandingStorePopup(Clone)", Player.Program.Screen());
			Assert.Equal(0, Revealed("E"));
			Session.Run("click ExpandingStorePopup(Clone)/closeButton", "frames 30", "key X", "click buttonBuy2", "frames 200");
			Assert.Equal(int.MaxValue - 250, player.GetCoins());
			Assert.True(Revealed("E") > 0);

			// A vowel stored from a reward is taken before coins.
			player.ModifyTrackedBoosterQuantity(TrackedBoosterType.Ingame_Vowel, 1);
			Session.Run("click m_vowelButton", "frames 30", "click buttonBuy4", "frames 200");
			Assert.Equal(0, player.GetTrackedBoosterQuantity(TrackedBoosterType.Ingame_Vowel));
			Assert.Equal(int.MaxValue - 250, player.GetCoins());
			Assert.True(Revealed("O") > 0);
			EngineHost.Quit();
		}
	}
}
