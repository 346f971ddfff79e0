using System.IO;
using Newtonsoft.Json.Linq;
using QuameVio.ZallaVan;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The player's save and the lives kept in it.
	public class SaveJobTests
	{
		static readonly string SaveFile = Path.Combine(Session.DataDir, "saves", "save_local.json");

		static void EditSave(System.Action<JObject> edit)
		{
			JObject save = JObject.Parse(File.ReadAllText(SaveFile));
			edit(save);
			File.WriteAllText(SaveFile, save.ToString());
		}

		[Fact]
		public void ANewSaveHoldsTheStartingLivesWhichAreReadBackAndRegenerateByServerTimeUpToTheLimit()
		{
			Session.StartFresh("WorldMap");
			Session.Run("frames 60");
			long now = ServerTime.GetCurrentServerTime();
			EngineHost.Quit();
			Assert.Equal(GameConstants.ints["HEART_LIMIT"], (int)JObject.Parse(File.ReadAllText(SaveFile))["life"]);

			EditSave(save => { save["life"] = 3; save["lastLifeReplenished"] = now; });
			Session.Start("WorldMap");
			Session.Run("frames 300");
			Assert.Contains("lifeCount \"3\"", Player.Program.Screen());
			EngineHost.Quit();

			// Four intervals ago by the server's clock, with two lives left: four lives back, but no more
			// than the limit.
			EditSave(save => { save["life"] = 2; save["lastLifeReplenished"] = now - 4 * HeartReplenishTimer.restoreDurationInSecs; });
			using (new LocalServer())
			{
				Session.Start("WorldMap");
				for (int i = 0; i < 300 && !ServerTime.isServerTimeFetched; i++)
				{
					Session.Run("frames 1");
					System.Threading.Thread.Sleep(10);
				}
				Session.Run("frames 300");
				Assert.True(ServerTime.isServerTimeFetched);
				Assert.Equal(GameConstants.ints["HEART_LIMIT"], SaveService.instance.playerData.life);
				Assert.Contains("lifeCount \"" + GameConstants.ints["HEART_LIMIT"] + "\"", Player.Program.Screen());
				EngineHost.Quit();
			}
		}

		[Fact]
		public void UnlimitedHeartsExtendByTheHoursAddedAndNoLifeIsSpentWhileTheyRun()
		{
			// With this seed the daily wheel's free spin lands on unlimited hearts.
			System.Environment.SetEnvironmentVariable("GAME_SEED", "18");
			try
			{
				Session.StartFresh("WorldMap");
				Session.Run("frames 30");
				// A player to whom the wheel has been shown, with an hour of unlimited hearts left.
				PlayerData player = SaveService.instance.playerData;
				player.highestLevelCompletedIndex = 2;
				player.unlockedDaily = player.hasSeenFTUEForDaily = player.hasSeenFTUEForStarChest = player.hasSeenFTUEForEventTab = true;
				player.m_unlimitedHeartsTimer = System.DateTimeOffset.Now.AddHours(1);
				EngineHost.Quit();

				Session.Start("WorldMap");
				Session.Run("frames 60", "click spinButton", "frames 900");
				var spin = SdkJobTests.LastEvent("spinEvent");
				Assert.Equal("UNLIMITED_HEART_HOURS", spin["itemName"]);
				double hours = (SaveService.instance.playerData.m_unlimitedHeartsTimer - System.DateTimeOffset.Now).TotalHours;
				Assert.InRange(hours, 1.45, 1.55);
				EngineHost.Quit();
			}
			finally { System.Environment.SetEnvironmentVariable("GAME_SEED", null); }

			Session.Start("Gameplay");
			Session.Run("frames 400", "drag 540 1000 212 1325", "frames 240", "click pauseButton", "frames 30", "click quitButton", "frames 30");
			// Leaving after a shot asks without the warning of a lost heart, and costs none.
			Assert.Contains("ReturnToMapPopup(Clone)", Player.Program.Screen());
			Session.Run("click ReturnToMapPopup(Clone)/confirmButton", "frames 120");
			Assert.Equal("WorldMap", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			Assert.Equal(GameConstants.ints["HEART_LIMIT"], SaveService.instance.playerData.life);
			EngineHost.Quit();
		}
	}
}
