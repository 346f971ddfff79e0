using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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
		static BubbleColorMask[] PlayLevel1Downloading(string name)
		{
			Session.StartFresh("WorldMap");
			AwaitDownload(name);
			Session.Run("frames 360");
			EngineHost.Quit();
			Session.Start("Gameplay");
			Session.Run("frames 60");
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
				BubbleColorMask[] played = PlayLevel1Downloading("level_1_1.0.bytes");
				Assert.Equal(55, played.Length);
				Assert.Equal(BubbleColorMask.Blue, played[0]);
				foreach (byte[] bad in new[] { new byte[0], System.Text.Encoding.UTF8.GetBytes("not a level") })
				{
					Serve(server, "level_1_1.0.bytes", bad);
					Assert.Equal(44, PlayLevel1Downloading("level_1_1.0.bytes").Length);
				}
			}
			System.Environment.SetEnvironmentVariable("GAME_BUNDLE_ID", null);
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

		// Puts a file on the content server and in its content list. The game downloads only under a
		// bundle id that its download manager knows, so the first one its source lists is taken.
		public static void Serve(LocalServer server, string name, byte[] bytes)
		{
			string root = System.AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "Game.sln"))) root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
			string source = File.ReadAllText(Path.Combine(root, "001_QuameVio", "src", "QuameVio", "ServerService", "PriorityDownloadManager.cs"));
			System.Environment.SetEnvironmentVariable("GAME_BUNDLE_ID", Regex.Match(source, "case \"([^\"]+)\":").Groups[1].Value);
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
