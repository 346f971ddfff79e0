using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Content from the server and the game's sound, as a player meets them from the start.
	public class ContentAndSoundTests : IDisposable
	{
		static readonly string Cache = Path.Combine(Session.DataDir, "cache");

		// Downloads go to the CDN path of a bundle id the download manager knows: its first.
		public ContentAndSoundTests()
		{
			string root = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "Game.sln"))) root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
			string code = File.ReadAllText(Path.Combine(root, "001_QuameVio/src/QuameVio/ServerService/PriorityDownloadManager.cs"));
			Environment.SetEnvironmentVariable("GAME_BUNDLE_ID", Regex.Match(code, "case \"([^\"]+)\"").Groups[1].Value);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("GAME_BUNDLE_ID", null);
		}

		// A first start on this machine with the server running: nothing saved but the server's folder.
		static void StartFresh(string scene)
		{
			foreach (string path in Directory.GetFileSystemEntries(Session.DataDir))
				if (Path.GetFileName(path) != "cdn") { if (Directory.Exists(path)) Directory.Delete(path, true); else File.Delete(path); }
			Session.Start(scene);
		}

		// Lists a file last on the server with its modified time, replacing an entry of the same name.
		static void Publish(LocalServer server, string name, string content, int modified)
		{
			File.WriteAllText(Path.Combine(server.Folder, name), content);
			string list = Path.Combine(server.Folder, "TALTETRO.json");
			string entry = "{ \"CDNURL\": \"https://cdn.games.example/content/prod/" + name + "\", \"fileName\": \"" + name + "\", \"lastModifiedOn\": \"" + modified + "\" }";
			string text = Regex.Replace(File.ReadAllText(list), "\\{[^{}]*\"fileName\": \"" + Regex.Escape(name) + "\"[^{}]*\\},?", "");
			int end = text.LastIndexOf(']');
			File.WriteAllText(list, text.Substring(0, end).TrimEnd().TrimEnd(',') + ", " + entry + text.Substring(end));
		}

		[Fact]
		public void TheContentListIsFetchedAtStartAndOnlyNewOrChangedFilesAreDownloaded()
		{
			using (var server = new LocalServer())
			{
				Publish(server, "level_2.bytes", "level two", 1767225600);
				StartFresh("Title");
				Session.Run("frames 400");
				EngineHost.Quit();
				Assert.Equal("level two", File.ReadAllText(Path.Combine(Cache, "level_2.bytes")));
				foreach (string file in Directory.GetFiles(server.Folder))
					Assert.True(Path.GetFileName(file) == "TALTETRO.json" || File.Exists(Path.Combine(Cache, Path.GetFileName(file))), file);
				Assert.Contains("level_2.bytes", QuameVio.Encryption.Decrypt(PlayerPrefs.GetString("CdnFileServerTimestamps")));

				var old = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				File.SetLastWriteTimeUtc(Path.Combine(Cache, "MinimapEventDatabase.json"), old);
				File.WriteAllText(Path.Combine(Cache, "level_99.bytes"), "no longer listed");
				Publish(server, "level_2.bytes", "level two, changed", 1767312000);
				Session.Start("Title");
				Session.Run("frames 400");
				EngineHost.Quit();
				Assert.Equal("level two, changed", File.ReadAllText(Path.Combine(Cache, "level_2.bytes")));
				Assert.Equal(old, File.GetLastWriteTimeUtc(Path.Combine(Cache, "MinimapEventDatabase.json")));
				Assert.False(File.Exists(Path.Combine(Cache, "level_99.bytes")));
			}
		}

		[Fact]
		public void LevelFilesPastTheBuiltInOnesAreFetchedBeforeTheOthers()
		{
			using (var server = new LocalServer())
			{
				Publish(server, "level_61.bytes", "level 61", 1767225600);
				Publish(server, "level_62.bytes", "level 62", 1767225600);
				StartFresh("Title");
				Session.Run("frames 300");
				EngineHost.Quit();
				DateTime levels = File.GetLastWriteTimeUtc(Path.Combine(Cache, "level_62.bytes"));
				Assert.True(File.GetLastWriteTimeUtc(Path.Combine(Cache, "level_61.bytes")) <= levels);
				foreach (string file in Directory.GetFiles(server.Folder))
					if (!Path.GetFileName(file).StartsWith("level_6") && Path.GetFileName(file) != "TALTETRO.json")
						Assert.True(File.GetLastWriteTimeUtc(Path.Combine(Cache, Path.GetFileName(file))) > levels, file);
			}
		}
	}
}
