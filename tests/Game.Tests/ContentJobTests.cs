/*
 * Each test serves content from a LocalServer, starts WorldMap, and reads the screen or
 * Application.temporaryCachePath. LevelDataJobTests.Serve adds a file to the list, and
 * AwaitDownload runs single frames with 10 ms sleeps until the file reaches the cache.
 */
using System.IO;
using System.Linq;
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
				// Only one row's value changes, so any "Sign in" on screen can only come from the
				// downloaded file.
				LevelDataJobTests.Serve(server, "Localization.csv", System.Text.Encoding.UTF8.GetBytes(texts.Replace("InviteFriendsButtonText_Disconnected,Connect", "InviteFriendsButtonText_Disconnected,Sign in")));
				Session.StartFresh("WorldMap");
				// Before the download finishes, the built-in text is shown.
				Assert.Contains("inviteFriendsText \"Connect\"", Player.Program.Screen());
				LevelDataJobTests.AwaitDownload("Localization.csv");
				Session.Run("frames 180");
				// The downloaded localization changes the text in the running scene.
				Assert.Contains("inviteFriendsText \"Sign in\"", Player.Program.Screen());
				EngineHost.Quit();
			}
		}

		[Fact]
		public void AFileAskedForByNameIsFetchedBeforeTheOthers()
		{
			using (var server = new LocalServer())
			{
				// The map asks for the event database by name; the content list names it last.
				string list = Path.Combine(server.Folder, "TALTETRO.json");
				var content = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(list));
				var files = (Newtonsoft.Json.Linq.JArray)content["TALTETRO"];
				var asked = files.First(f => (string)f["fileName"] == "MinimapEventDatabase.json");
				asked.Remove();
				// The entry is removed and re-added, moving it to the end of the array.
				files.Add(asked);
				File.WriteAllText(list, content.ToString());
				LevelDataJobTests.Serve(server, "Localization.csv", File.ReadAllBytes(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Localization.csv")));
				Session.StartFresh("WorldMap");
				LevelDataJobTests.AwaitDownload("Localization.csv");
				Session.Run("frames 60");
				string cache = Application.temporaryCachePath;
				System.DateTime first = File.GetLastWriteTimeUtc(Path.Combine(cache, "MinimapEventDatabase.json"));
				// Only the entries in this earlier in-memory array are compared; the event
				// database must be written strictly before each of them.
				foreach (string other in files.Select(f => (string)f["fileName"]).Where(n => n != "MinimapEventDatabase.json"))
					Assert.True(first < File.GetLastWriteTimeUtc(Path.Combine(cache, other)), other);
				EngineHost.Quit();
			}
		}

		[Fact]
		public void AListedFileMissingOnTheServerEndsItsRequestWithAnErrorAndNoPath()
		{
			using (var server = new LocalServer())
			{
				File.Delete(Path.Combine(server.Folder, "CruiseShip1_Level5.bytes"));
				Session.StartFresh("WorldMap");
				var request = new CdnRequest("CruiseShip1_Level5.bytes", Priority.High);
				// The request ends on its own; the loop allows at most 300 frames.
				for (int i = 0; i < 300 && request.keepWaiting; i++)
				{
					Session.Run("frames 1");
					System.Threading.Thread.Sleep(10);
				}
				// A failed request leaves LocalPath null and sets Error.
				Assert.Null(request.LocalPath);
				Assert.NotNull(request.Error);
				EngineHost.Quit();
			}
		}
	}
}
