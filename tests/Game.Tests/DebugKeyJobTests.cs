/*
 * On WorldMap, with life dropped to 1 beforehand, X sets coins to int.MaxValue and Z fills life to
 * HEART_LIMIT, which lifeCount then shows.
 */
using QuameVio.ZallaVan;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The debug keys, in any scene.
	public class DebugKeyJobTests
	{
		[Fact]
		public void XGivesCoinsAndZFillsLives()
		{
			Session.StartFresh("WorldMap");
			Session.Run("frames 30");
			PlayerData player = SaveService.instance.playerData;
			player.life = 1;
			Session.Run("key X", "key Z", "frames 2");
			Assert.Equal(int.MaxValue, player.GetCoins());
			Assert.Equal(GameConstants.ints["HEART_LIMIT"], player.life);
			Assert.Contains("lifeCount \"" + player.life + "\"", Player.Program.Screen());
			EngineHost.Quit();
		}
	}
}
