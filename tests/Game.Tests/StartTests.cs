/*
 * Starts the Title scene in this process to check the command loop and the screen dump. A restart
 * then checks that a timestamp set through FileTimestamps is read back after it but is not stored
 * in playerprefs.json.
 */
using System.IO;
using FentaTo.Services;
using QuameVio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void PlayerLoadsTitleRunsStartUpMethodsAndShowsTheScreen()
		{
			Session.Start();
			Assert.Equal("Title\n", Session.Run("scene").Replace("\r", ""));
			Assert.Contains("StopWatchMono", Session.Run("frames 5", "screen"));
			// An unrecognised command answers with text rather than throwing.
			Assert.Contains("unknown command", Session.Run("jump"));
			EngineHost.Quit();
		}

		[Fact]
		public void PlayerPrefsWrittenByTheGameSurviveARestart()
		{
			Session.Start();
			var written = new FileTimestamps();
			written.Initialize();
			var stamp = new System.DateTimeOffset(2026, 12, 1, 10, 30, 0, System.TimeSpan.Zero);
			written.SetTimestamp("level_7.bytes", stamp);
			EngineHost.Quit();

			Session.Start();
			var read = new FileTimestamps();
			read.Initialize();
			Assert.True(read.HasTimestamp("level_7.bytes"));
			Assert.Equal(stamp, read.GetTimestamp("level_7.bytes"));
			Assert.DoesNotContain("level_7", File.ReadAllText(Path.Combine(Session.DataDir, "playerprefs.json")));
			EngineHost.Quit();
		}
	}
}
