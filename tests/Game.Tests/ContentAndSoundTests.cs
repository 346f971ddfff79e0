/*
 * Tests run the game against a LocalServer whose folder holds the content files and the
 * TALTETRO.json list, then check the cache folder, the stored timestamps and the AudioManager line
 * of the screen. Server removes MinimapEventDatabase.json from both the folder and the list.
 * Unlisted strips an entry from the list text, and Publish writes a file and lists it last. The
 * content tests quit the engine before inspecting files; the sound test reads the screen while the
 * game runs.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Content from the server and the game's sound, as a player meets them from the start.
	public class ContentAndSoundTests
	{
		/// <summary>
		/// The folder the game downloads into; files here are matched to the server folder by name.
		/// </summary>
		static readonly string Cache = Path.Combine(Session.DataDir, "cache");

		// The server without the cruise schedule, whose event would stay loaded in this test process.
		static LocalServer Server()
		{
			var server = new LocalServer();
			File.Delete(Path.Combine(server.Folder, "MinimapEventDatabase.json"));
			// Deleting the file alone would leave it listed, so the list is rewritten without its
			// entry.
			File.WriteAllText(List(server), Unlisted(server, "MinimapEventDatabase.json"));
			return server;
		}

		static string List(LocalServer server)
		{
			return Path.Combine(server.Folder, "TALTETRO.json");
		}

		static string Unlisted(LocalServer server, string name)
		{
			// This removes a brace-delimited object without nested braces that holds "fileName":
			// "name" with one space after the colon, as Publish writes it, along with a comma
			// after it; for example [{a},{b}] with b matched becomes [{a},].
			string text = Regex.Replace(File.ReadAllText(List(server)), "\\{[^{}]*\"fileName\": \"" + Regex.Escape(name) + "\"[^{}]*\\},?", "");
			int end = text.LastIndexOf(']');
			// This trims the comma left before the last ']', so [{a},] becomes [{a}].
			return text.Substring(0, end).TrimEnd().TrimEnd(',') + text.Substring(end);
		}

		// Lists a file last on the server with its modified time, replacing an entry of the same name.
		static void Publish(LocalServer server, string name, string content, int modified)
		{
			File.WriteAllText(Path.Combine(server.Folder, name), content);
			// Unlisting first makes a second Publish of the same name replace its entry rather
			// than add a duplicate.
			string text = Unlisted(server, name);
			int end = text.LastIndexOf(']');
			// The entry is inserted just before the closing ']' with a leading comma, so it comes
			// last in list order.
			File.WriteAllText(List(server), text.Substring(0, end) + ", { \"CDNURL\": \"https://cdn.games.example/content/prod/" + name + "\", \"fileName\": \"" + name + "\", \"lastModifiedOn\": \"" + modified + "\" }" + text.Substring(end));
		}

		[Fact]
		public void TheContentListIsFetchedAtStartAndOnlyNewOrChangedFilesAreDownloaded()
		{
			using (var server = Server())
			{
				Publish(server, "level_2.bytes", "level two", 1767225600);
				Session.StartFresh("Title");
				Session.Run("frames 400");
				EngineHost.Quit();
				Assert.Equal("level two", File.ReadAllText(Path.Combine(Cache, "level_2.bytes")));
				foreach (string file in Directory.GetFiles(server.Folder))
					Assert.True(Path.GetFileName(file) == "TALTETRO.json" || File.Exists(Path.Combine(Cache, Path.GetFileName(file))), file);
				// The game keeps the listed times in PlayerPrefs, encrypted; the second start
				// compares against them.
				Assert.Contains("level_2.bytes", QuameVio.Encryption.Decrypt(PlayerPrefs.GetString("CdnFileServerTimestamps")));

				var old = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				// An old write time shows whether the second start rewrote the file; its listed
				// time is unchanged, so it must not be downloaded again.
				File.SetLastWriteTimeUtc(Path.Combine(Cache, "CruiseShip1_Level1.bytes"), old);
				File.WriteAllText(Path.Combine(Cache, "level_99.bytes"), "no longer listed");
				Publish(server, "level_2.bytes", "level two, changed", 1767312000);
				// Start, unlike StartFresh, is expected to keep the first run's cache and stored
				// times, which the checks below depend on.
				Session.Start("Title");
				Session.Run("frames 400");
				EngineHost.Quit();
				Assert.Equal("level two, changed", File.ReadAllText(Path.Combine(Cache, "level_2.bytes")));
				Assert.Equal(old, File.GetLastWriteTimeUtc(Path.Combine(Cache, "CruiseShip1_Level1.bytes")));
				// A cached file that the list no longer names is deleted.
				Assert.False(File.Exists(Path.Combine(Cache, "level_99.bytes")));
			}
		}

		[Fact]
		public void LevelFilesPastTheBuiltInOnesAreFetchedBeforeTheOthers()
		{
			using (var server = Server())
			{
				Publish(server, "level_61.bytes", "level 61", 1767225600);
				Publish(server, "level_62.bytes", "level 62", 1767225600);
				Session.StartFresh("Title");
				Session.Run("frames 300");
				EngineHost.Quit();
				DateTime levels = File.GetLastWriteTimeUtc(Path.Combine(Cache, "level_62.bytes"));
				// Download order is read from write times: level_61 is written no later than
				// level_62, and every other served file is written strictly after it.
				Assert.True(File.GetLastWriteTimeUtc(Path.Combine(Cache, "level_61.bytes")) <= levels);
				foreach (string file in Directory.GetFiles(server.Folder))
					if (!Path.GetFileName(file).StartsWith("level_6") && Path.GetFileName(file) != "TALTETRO.json")
						Assert.True(File.GetLastWriteTimeUtc(Path.Combine(Cache, Path.GetFileName(file))) > levels, file);
			}
		}

		[Fact]
		public void EachScenePlaysItsMusicAStingDucksItAndTheSettingsSetTheVolumes()
		{
			// A separate Player process in which the settings toggles turn the music to 0.00 and
			// save sfxVolume 0.0.
			string output = Session.Play("WorldMap", "1", new string[0], "frames 60", "click settingsButton", "frames 30", "click bgmToggle", "click sfxToggle", "frames 30", "screen");
			Assert.Contains("AudioManager ~BackgroundMusic_World1 0.00", output);
			Assert.Contains("\"sfxVolume\": 0.0", File.ReadAllText(Path.Combine(Session.DataDir, "play", "playerprefs.json")));

			using (var server = Server())
			{
				Session.StartFresh("Title");
				Session.Run("frames 120");
				Assert.Contains("AudioManager ~titleScreenBgm 1.00", Player.Program.Screen());
				Session.Run("click littlePlayButton", "frames 30");
				// Pressing play halves the title music from 1.00 to 0.50.
				Assert.Contains("AudioManager ~titleScreenBgm 0.50", Player.Program.Screen());
				Session.Run("frames 370");
				Assert.Contains("AudioManager ~BackgroundMusic_World1 0.80", Player.Program.Screen());
				Session.Run("drag 540 1000 212 1325", "frames 240", "drag 540 1000 610 1325", "frames 240", "drag 540 1000 938 1325", "frames 200");
				// The three drags win level 1; winSfx plays at 1.00 and ducks the music from 0.80
				// to 0.24, which is 0.3 of it.
				Assert.Contains("AudioManager ~BackgroundMusic_World1 0.24 ~winSfx 1.00", Player.Program.Screen());
				Session.Run("frames 160");
				// Once the sting ends, the music returns to 0.80.
				Assert.Contains("AudioManager ~BackgroundMusic_World1 0.80", Player.Program.Screen());
				Assert.DoesNotContain("winSfx", Player.Program.Screen());
				EngineHost.Quit();

				// The Minimap scene plays its own cruise-ship music.
				Session.Start("Minimap");
				Session.Run("frames 120");
				Assert.Contains("AudioManager ~BackgroundMusic_CruiseShip", Player.Program.Screen());
				EngineHost.Quit();
			}
		}
	}
}
