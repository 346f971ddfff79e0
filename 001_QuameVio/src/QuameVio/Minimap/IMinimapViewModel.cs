/*
 * Display-ready data for the minimap screen, with the coin count and times already formatted as
 * strings, plus the commands its buttons invoke. GetEarnedStarCountForLevelNumber takes a level
 * number, not an index.
 */
using UnityEngine;

namespace QuameVio.Minimap
{
	public interface IMinimapViewModel
	{
		Texture2D PlayerPicture { get; }
		string CoinCount { get; }
		bool HasFullLives { get; }
		bool HasUnlimitedLives { get; }
		int LifeCount { get; }
		string TimeUntilNextHeart { get; }
		string TimeRemaining { get; }
		string[] PrizeStrings { get; }
		bool LeavingMinimapScene { get; }
		int LevelNumberCompleted { get; }
		string LastLevelOutcome { get; }
		void OpenLevel(int levelNumber);
		void OnMoreLivesButtonClicked();
		int GetEarnedStarCountForLevelNumber(int levelNumberNotIndex);
		void ShowSettings();
		void ShowInbox();
		void OpenCurrencyStorePopup();
		void LeaveMinimapScene();
	}
}
