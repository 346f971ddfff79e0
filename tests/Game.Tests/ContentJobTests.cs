using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Content the game downloads from its server.
	public class ContentJobTests
	{
		[Fact]
		public void ADownloadedLocalizationChangesTheTexts()
		{
			using (var server = new LocalServer())
			{
				string texts = File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Localization.csv"));
				LevelDataJobTests.Serve(server, "Localization.csv", System.Text.Encoding.UTF8.GetBytes(texts.Replace("InviteFriendsButtonText_Disconnected,Connect", "InviteFriendsButtonText_Disconnected,Sign in")));
				Session.StartFresh("WorldMap");
				Assert.Contains("inviteFriendsText \"Connect\"", Player.Program.Screen());
				LevelDataJobTests.AwaitDownload("Localization.csv");
				Session.Run("frames 180");
				Assert.Contains("inviteFriendsText \"Sign in\"", Player.Program.Screen());
				EngineHost.Quit();
			}
			System.Environment.SetEnvironmentVariable("GAME_BUNDLE_ID", null);
		}
	}
}
