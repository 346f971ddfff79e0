using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using QuameVio.BubbleShooter;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Which level data the game plays: downloaded files, the spreadsheet override, old formats.
	public class LevelDataJobTests
	{
		static readonly string LevelFolder = Path.Combine(System.AppContext.BaseDirectory, "Resources", "LevelData");

		// A new player waits on the map until the server's files are downloaded, then plays the first level.
		static void PlayLevel1Downloading(string name)
		{
			Session.StartFresh("WorldMap");
			AwaitDownload(name);
			Session.Run("frames 360");
			EngineHost.Quit();
			Session.Start("Gameplay");
			Session.Run("frames 60");
		}

		// The colours on the board of the level played; the run ends.
		static BubbleColorMask[] Board()
		{
			BubbleColorMask[] board = Object.FindObjectOfType<Board>().cells.Where(c => c != null).Select(c => c.bubbleColorMask).ToArray();
			EngineHost.Quit();
			return board;
		}

		[Fact]
		public void ADownloadedLevelIsPlayedAndAnEmptyOrBrokenOneIsRefused()
		{
			using (var server = new LocalServer())
			{
				Serve(server, "level_1_1.0.bytes", File.ReadAllBytes(Path.Combine(LevelFolder, "level_2.bytes")));
				PlayLevel1Downloading("level_1_1.0.bytes");
				BubbleColorMask[] played = Board();
				Assert.Equal(55, played.Length);
				Assert.Equal(BubbleColorMask.Blue, played[0]);
				foreach (byte[] bad in new[] { new byte[0], System.Text.Encoding.UTF8.GetBytes("not a level") })
				{
					Serve(server, "level_1_1.0.bytes", bad);
					PlayLevel1Downloading("level_1_1.0.bytes");
					Assert.Equal(44, Board().Length);
				}
			}
		}

		[Fact]
		public void ASpreadsheetOverrideChangesALevelsShotsAndOneOfAnotherVersionIsIgnored()
		{
			using (var server = new LocalServer())
			{
				foreach (var sheet in new[] { ("1.3", "20"), ("1.2", "9") })
				{
					Serve(server, "SpreadsheetLevelData_1.3.csv", System.Text.Encoding.UTF8.GetBytes("Version," + sheet.Item1 + "\nLevel,Bubble Count,Star 1,Star 2,Star 3,,,,,,,,\n1,20,,,,,,,,,,,\n"));
					PlayLevel1Downloading("SpreadsheetLevelData_1.3.csv");
					Assert.Equal(sheet.Item2, Object.FindObjectOfType<BubbleCounterLabel>().GetComponentInChildren<UnityEngine.UI.Text>().text);
					EngineHost.Quit();
				}
			}
		}

		[Fact]
		public void ADownloadedLevelOfTheOldFormatIsPlayed()
		{
			// Level 2 written as a level of version 0.0.2: plain JSON, each bubble's data a JSON string.
			ILevelData level = new FlatBuffersLoader().LoadFromResources("level_2");
			var old = new JObject { ["version"] = "0.0.2", ["rowCount"] = level.rowCount, ["starScore1"] = level.starScore1,
				["bubbles"] = new JArray(level.bubbles.Select(b => new JObject { ["bubbleType"] = b.bubbleType, ["bubbleData"] = Newtonsoft.Json.JsonConvert.SerializeObject(b.bubbleData) })) };
			using (var server = new LocalServer())
			{
				Serve(server, "level_1_1.0.txt", System.Text.Encoding.UTF8.GetBytes(old.ToString()));
				PlayLevel1Downloading("level_1_1.0.txt");
				BubbleColorMask[] played = Board();
				Assert.Equal(55, played.Length);
				Assert.Equal(BubbleColorMask.Blue, played[0]);
			}
		}

		// Runs frames until the file is downloaded: downloads take real time, not the frames' time.
		public static void AwaitDownload(string name)
		{
			for (int i = 0; i < 300 && !File.Exists(Path.Combine(Application.temporaryCachePath, name)); i++)
			{
				Session.Run("frames 1");
				System.Threading.Thread.Sleep(10);
			}
		}

		// Puts a file on the content server and in its content list.
		public static void Serve(LocalServer server, string name, byte[] bytes)
		{
			File.WriteAllBytes(Path.Combine(server.Folder, name), bytes);
			string list = Path.Combine(server.Folder, "TALTETRO.json");
			JObject content = JObject.Parse(File.ReadAllText(list));
			JArray files = (JArray)content["TALTETRO"];
			string url = (string)files[0]["CDNURL"];
			if (!files.Any(f => (string)f["fileName"] == name)) files.Add(new JObject { ["CDNURL"] = url.Substring(0, url.LastIndexOf('/') + 1) + name, ["fileName"] = name, ["lastModifiedOn"] = "1767225600" });
			File.WriteAllText(list, content.ToString());
		}
	}
}
