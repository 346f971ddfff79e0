/*
 * Drives the StopWatch timers inside in-process starts. One test sleeps through a pause and a lost
 * focus and compares active with total time. One lets Quit write StopWatchData.bin and reads the
 * timer back at the next Start. One seeds that file with an end time two hours ahead and catches
 * the callback set before the Title loads.
 */
using System;
using System.IO;
using System.Threading;
using FentaTo.Services;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StopWatchTests
	{
		static string DataFile { get { return Path.Combine(Session.DataDir, "StopWatchData.bin"); } }

		[Fact]
		public void TimerCountsActiveAndTotalTimeAndSkipsPauses()
		{
			Session.Start();
			StopWatch.StartTimer("level");
			Thread.Sleep(60);
			StopWatch.Pause("level");
			float atPause = StopWatch.GetCurrent("level").gameTotal;
			Thread.Sleep(60);
			Assert.Equal(atPause, StopWatch.GetCurrent("level").gameTotal);
			StopWatch.Unpause("level");
			// Only the first sleep counts as active time. The sleep after losing focus adds to
			// gameTotal alone, so gameTotal reaches 0.1 while gameActive stays below it.
			EngineHost.ApplicationFocus(false);
			Thread.Sleep(60);
			WatchTime done = StopWatch.Finish("level");
			Assert.True(done.gameActive >= 0.05f && done.gameActive < done.gameTotal, done.ToString());
			Assert.True(done.gameTotal >= 0.1f, done.ToString());
			Assert.Null(StopWatch.GetCurrent("level"));
			EngineHost.Quit();
		}

		[Fact]
		public void TimersAreSavedAndLoadedAtTheNextStart()
		{
			Session.Start();
			StopWatch.StartTimer("session", true);
			EngineHost.Quit();
			Assert.Contains("\"session\"", File.ReadAllText(DataFile));

			Session.Start();
			WatchTime loaded = StopWatch.GetCurrent("session");
			Assert.NotNull(loaded);
			Assert.False(loaded.isMucked);
			StopWatch.Finish("session");
			EngineHost.Quit();
		}

		[Fact]
		public void StoredEndInTheFutureMarksTheTimerAndRaisesOnMuckingFound()
		{
			string future = DateTimeOffset.Now.AddHours(2).ToString("o");
			Directory.CreateDirectory(Session.DataDir);
			File.WriteAllText(DataFile, "{\"watches\":[{\"key\":\"clock\",\"startString\":\"" + future + "\",\"endString\":\"" + future + "\",\"gameActive\":3,\"gameTotal\":4,\"isMucked\":false}]}");
			string found = null;
			Session.Start("Title", () => StopWatch.OnMuckingFound = key => found = key);
			Assert.Equal("clock", found);
			Assert.True(StopWatch.Finish("clock").isMucked);
			EngineHost.Quit();
		}
	}
}
