using QuameVio.ZallaVan;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The device's and the messaging service's part: pause and focus, messages, pushes, deeplinks, gestures.
	public class DeviceAndMessagingTests
	{
		[Fact]
		public void PauseSchedulesNotificationsResumeCancelsThemAndFocusLossMutes()
		{
			Session.StartFresh("WorldMap");
			Session.Run("frames 30", "pause");
			Assert.Equal("TreasureHunt", PlayerPrefs.GetString("Sony_LPID_Let'sgoo"));
			Session.Run("resume");
			Assert.False(PlayerPrefs.HasKey("Sony_LPID_Let'sgoo"));
			Session.Run("focus off");
			Assert.Equal(0f, AudioManager.instance.bgmVolume);
			Session.Run("focus on");
			Assert.Equal(1f, AudioManager.instance.bgmVolume);
			EngineHost.Quit();
		}
	}
}
