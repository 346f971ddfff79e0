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

		// A new player waits on the map until the server's files are downloaded, then plays a level (the first).
		static void PlayLevelDownloading(string name, int number = 1)
		{
			Session.StartFresh("WorldMap");
			AwaitDownload(name);
			Session.Run("frames 360");
			EngineHost.Quit();
			Session.Start("Gameplay", () => BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.levelIndexKey, number - 1));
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
				PlayLevelDownloading("level_1_1.0.bytes");
				BubbleColorMask[] played = Board();
				Assert.Equal(55, played.Length);
				Assert.Equal(BubbleColorMask.Blue, played[0]);
				foreach (byte[] bad in new[] { new byte[0], System.Text.Encoding.UTF8.GetBytes("not a level") })
				{
					Serve(server, "level_1_1.0.bytes", bad);
					PlayLevelDownloading("level_1_1.0.bytes");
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
					PlayLevelDownloading("SpreadsheetLevelData_1.3.csv");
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
				PlayLevelDownloading("level_1_1.0.txt");
				BubbleColorMask[] played = Board();
				Assert.Equal(55, played.Length);
				Assert.Equal(BubbleColorMask.Blue, played[0]);
			}
		}

		[Fact]
		public void ARandomLetterGroupAfterOneWithoutLettersDealsItsLettersInEachGameMode()
		{
			using (var server = new LocalServer())
			{
				foreach (int number in new[] { 6, 5, 7 })
				{
					// The level in the old format with three groups: the letters of its letter bubbles, which name group 0,
					// one without letters, and a "Q", which its first other bubble, made a letter bubble, names.
					var level = (QuameVio.ZallaVan.LevelData)new FlatBuffersLoader().LoadFromResources("level_" + number);
					var groups = new JArray(Group(level.bubbles.Where(b => b.bubbleType == Player.Bubbles.RandomLetterBubble).Select(b => Letter(System.Convert.ToInt32(b.bubbleData["zallavan_Letter"]))).ToArray()), Group(), Group(Letter(81)));
					int made = level.bubbles.FindIndex(b => b.bubbleType != Player.Bubbles.RandomLetterBubble);
					var bubbleData = new System.Collections.Generic.Dictionary<string, object>(level.bubbles[made].bubbleData) { ["zallavan_randomletterindex"] = 2, ["zallavan_Letter"] = 65, ["zallavan_wrongLetter"] = false };
					var old = new JObject { ["version"] = "0.0.2", ["rowCount"] = level.rowCount, ["gameMode"] = (int)level.gameMode, ["levelSettings"] = JObject.FromObject(level.levelSettings), ["randomLetterBubbles"] = groups,
						["bubbles"] = new JArray(level.bubbles.Select((b, i) => new JObject { ["bubbleType"] = i == made ? Player.Bubbles.RandomLetterBubble : b.bubbleType, ["bubbleData"] = Newtonsoft.Json.JsonConvert.SerializeObject(i == made ? bubbleData : b.bubbleData) })) };
					string name = "level_" + number + "_1.0.txt";
					Serve(server, name, System.Text.Encoding.UTF8.GetBytes(old.ToString()));
					PlayLevelDownloading(name, number);
					Assert.Contains(Object.FindObjectOfType<Board>().cells.OfType<QuameVio.ZallaVan.RandomLetterBubble>(), b => b.letter == 81 && b.wrongLetter);
					EngineHost.Quit();
				}
			}
		}

		static JObject Letter(int id)
		{
			return new JObject { ["LetterBubbleId"] = id, ["LetterValueString"] = ((char)id).ToString() };
		}

		static JObject Group(params JObject[] letters)
		{
			return new JObject { ["LetterList"] = new JArray(letters) };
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
