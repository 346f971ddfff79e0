using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// What the game tells the outside services: analytics events and local notifications.
	public class SdkJobTests
	{
		static List<Dictionary<string, string>> Named(string name)
		{
			return SwrveComponent.Instance.SDK.Events.Where(e => (string)e["type"] == "event" && (string)e["name"] == name)
				.Select(e => (Dictionary<string, string>)e["payload"]).ToList();
		}

		[Fact]
		public void TheInstallEventIsRecordedOnceAndTheUpdateEventOncePerNewVersion()
		{
			Session.StartFresh("Title");
			Session.Run("frames 5");
			Assert.Equal("1.0.0", Assert.Single(Named("appInstalled"))["version"]);
			Assert.Empty(Named("appUpdated"));
			EngineHost.Quit();

			Session.Start("Title");
			Session.Run("frames 5");
			Assert.Empty(Named("appInstalled"));
			Assert.Empty(Named("appUpdated"));
			EngineHost.Quit();

			System.Environment.SetEnvironmentVariable("GAME_VERSION", "1.1.0");
			try
			{
				Session.Start("Title");
				Session.Run("frames 5");
				Dictionary<string, string> update = Assert.Single(Named("appUpdated"));
				Assert.Equal("1.1.0", update["version"]);
				Assert.Equal("1.0.0", update["previousVersion"]);
				Assert.Empty(Named("appInstalled"));
				EngineHost.Quit();
			}
			finally { System.Environment.SetEnvironmentVariable("GAME_VERSION", null); }
		}
	}
}
