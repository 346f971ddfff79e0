/*
 * Player and event data behind the minimap scene: hearts, coins and lives, event progress flags
 * and times, completed events and per-level results. It also carries the actions to save, clear
 * player data, play a level by file name and number, leave the scene and fetch the player picture,
 * which comes back through a callback instead of a return value.
 */
using System;
using QuameVio.ZallaVan;
using UnityEngine;

namespace QuameVio.Minimap
{
	public interface IMinimapModel
	{
		int HeartsRemaining { get; }
		bool RewardsGivenForActiveEvent { get; set; }
		string ActiveEventId { get; set; }
		bool FtuePopupShown { get; set; }
		DateTimeOffset LastLevelOutcomeTime { get; set; }
		bool RunningOutOfTimeShown { get; set; }
		bool HasVisitedMinimapScene { get; set; }
		DateTimeOffset TimePlayerStartedEvent { get; set; }
		string[] CompletedEventIds { get; }
		int HighestMainGameLevelNumberCompleted { get; }
		string Cohort { get; }
		int CoinCount { get; }
		int LifeCount { get; }
		int MaxLives { get; }
		LevelResult[] LevelResults { get; set; }
		int LevelNumberCompleted { get; set; }
		string LastLevelOutcome { get; set; }
		void RecordEventIdAsComplete(string currentEventId);
		void Save();
		void CheatClearMinimapPlayerData();
		void PlayLevel(string levelFilename, int levelNumber);
		void LeaveMinimapScene();
		void GetPlayerPicture(Action<Texture2D> callback);
	}
}
