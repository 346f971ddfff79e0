/*
 * Declares the whole minimap model as abstract members, so a concrete subclass supplies the player
 * data and actions the minimap event code works with. That covers the active event id and its
 * flags, stored timestamps, completed event ids, level results, coins and lives, the player
 * picture, saving, launching a level, entering and leaving the minimap scene, and the popup
 * service. Nothing here holds state; each value comes from the subclass.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Windowing;
using QuameVio.ZallaVan;
using UnityEngine;

namespace QuameVio.Minimap
{
    public abstract class BaseMinimapModel : IMinimapModel, IMinimapMetaModel, IModel
    {
        /// <summary>
        /// The hearts remaining in a rogue like, within a mmap event.  0 means we're probably out of hearts.  Or we don't
        /// have an active mmap event, or we should reset our hearts.
        /// </summary>
        public abstract int HeartsRemaining { get; }
        
        public abstract bool RewardsGivenForActiveEvent { get; set; }
        public abstract string ActiveEventId { get; set; }
        public abstract bool FtuePopupShown { get; set; }
        /// <summary>
        /// DateTimeOffset stores the UTC offset with the time, so values saved in different time
        /// zones still compare correctly.
        /// </summary>
        public abstract DateTimeOffset LastLevelOutcomeTime { get; set; }
        public abstract bool RunningOutOfTimeShown { get; set; }
        public abstract bool HasVisitedMinimapScene { get; set; }
        public abstract DateTimeOffset TimePlayerStartedEvent { get; set; }
        public abstract string[] CompletedEventIds { get; }
        public abstract int HighestMainGameLevelNumberCompleted { get; }
        public abstract string Cohort { get; }
        public abstract bool RogueLike { get; }
        public abstract int CoinCount { get; }
        public abstract int LifeCount { get; }
        public abstract int MaxLives { get; }
        public abstract LevelResult[] LevelResults { get; set; }
        public abstract void RecordEventIdAsComplete(string currentEventId);
        public abstract void Save();
        public abstract void CheatClearMinimapPlayerData();
        public abstract bool GetRewardIdIsValid(string rewardId);
        public abstract void PlayLevel(string levelFilename, int levelNumber);
        public abstract void LeaveMinimapScene();
        /// <summary>
        /// The picture is passed to the callback instead of being returned, so a subclass may
        /// deliver it after the call has returned.
        /// </summary>
        public abstract void GetPlayerPicture(Action<Texture2D> callback);
        public abstract int LevelNumberCompleted { get; set; }
        public abstract void GoToMinimapScene();
        public abstract string LastLevelOutcome { get; set; }
        public abstract PopupService PopupService { get; }
    }
}
