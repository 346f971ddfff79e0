/*
 * Keeps a player's progress through the current minimap event in an IMinimapModel, and loads the
 * event's texture atlases before the minimap scene. Init must receive the model first. Until it
 * does, the flag getters fall back to 0 or false, and the flag setters log and return. After Init,
 * and again after each completion, a coroutine waits for an active event and completes it at once
 * if its rewards were already given. CompleteEvent records the event ID, resets the per-event
 * fields and saves, so the next event starts clean.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QuameVio;
using QuameVio.Minimap;
using QuameVio.ServerService;
using UnityEngine;
using QuameVio.Services.GalacticEvents;
using QuameVio.ZallaVan;



namespace QuameVio.Lannodex
{
    public class LannodexMinimapEventService : MonoBehaviour
    {
        public const string LEVEL_OUTCOME_WIN_KEY = "WIN";
        public const string LEVEL_OUTCOME_LOSE_KEY = "LOSE";

        /// <summary>
        /// Set by Awake; a later Awake replaces it.
        /// </summary>
        public static LannodexMinimapEventService Instance { get; private set; }
        private IMinimapModel Model { get; set; }

        private void Awake()
        {
            Instance = this;
        }

        public void Init(IMinimapModel model)
        {
            if (model == null)
            {
                LogIt.Error(this, "null model");
                return;
            }

            Model = model;

            StartCoroutine(FinishActiveEventIfRewardsGivenAndCheckAgain());
        }

        // This will force CompleteCurrentEvent when rewards were given, which implies the event is done,
        // but we didn't process it for some reason. Or if the event is over. Otherwise check again in a bit.
        private IEnumerator FinishActiveEventIfRewardsGivenAndCheckAgain()
        {
            if (Model == null)
            {
                LogIt.Error(this, "Cannot do anything with a null Model.");
                yield return null;
            }

            // Polls every 15 seconds until MinimapEventManager reports an active event, then
            // checks the model's rewards flag once and ends.
            MinimapEventData currentEvent = null;

            while(currentEvent == null)
            {
                currentEvent = MinimapEventManager.Instance.GetActiveEvent();

                if (currentEvent == null)
                {
                    yield return new WaitForSeconds(15);                    
                }
            }

            // New scenario: The player beat all the levels, it was called out by this service, but it didn't get
            //              a chance to save the player data. No biggie, just force this server in a bit, 
            //              if the event is complete, we should be rewarding the player.
            if (Model != null && Model.RewardsGivenForActiveEvent)
            {
                // Example: rewards were given for an active event whose completion was never
                // saved. This call completes it, and CompleteEvent starts the watcher again for
                // the next event.
                CompleteCurrentEvent();
            }
        }

        /// <summary>
        /// A null or empty ID returns before the model is touched. The model must already be set,
        /// as it is used here without a null check.
        /// </summary>
        public void CompleteEvent(string eventId)
        {
            if (string.IsNullOrEmpty(eventId))
            {
                LogIt.Warn(this, "missing eventId");
                return;
            }

            // Record the event Id as completed.
            Model.RecordEventIdAsComplete(eventId);

            // Reset player event settings so that when the next event starts, the minimap functions correctly.
            // This includes resetting UI hiding/showing state based on whether an event is currently running.
            Model.ActiveEventId = string.Empty;
            Model.FtuePopupShown = false;
            Model.LastLevelOutcome = string.Empty;

            // Without server time, the previous outcome time is kept.
            if (ServerTime.isServerTimeFetched)
            {
                // HACK: DateTime.Min doesn't work, so I'm hacking around this with just a flat out DateTime.
                Model.LastLevelOutcomeTime = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
            }

            Model.LevelNumberCompleted = 0;
            Model.RunningOutOfTimeShown = false;
            Model.HasVisitedMinimapScene = false;

            Model.TimePlayerStartedEvent = DateTimeOffset.MinValue;
            Model.RewardsGivenForActiveEvent = false;
            Model.LevelResults = new LevelResult[0];

            // All the resets are saved together in this one Save call.
            Model.Save();

            // Restarting the watcher while the same event is still active does nothing further,
            // because its rewards flag was just cleared.
            StartCoroutine(FinishActiveEventIfRewardsGivenAndCheckAgain());
        }

        /// <summary>
        /// Looks up the active event and completes it by ID; when no event is active, it logs and
        /// does nothing.
        /// </summary>
        public void CompleteCurrentEvent()
        {
            MinimapEventData currentEvent = MinimapEventManager.Instance.GetActiveEvent();

            if (currentEvent == null)
            {
                LogIt.Error(this, "Expected a currentEvent to complete.");
                return;
            }

            CompleteEvent(currentEvent.ID);
        }

        /// <summary>
        /// Progress is the completed level count, or 0 when no model is set.
        /// </summary>
        public int GetCurrentEventProgress()
        {
            if(Model == null)
            {
                return 0;
            }

            return Model.LevelNumberCompleted;
        }


        /// <summary>
        /// Clears the last level outcome, stamps the time when server time is available, and saves.
        /// </summary>
        public void ResetLevelWinStatus()
        {
            if (Model == null)
            {
                LogIt.Error(this, "Cannot reset level win status. null model.");
                return;
            }

            Model.LastLevelOutcome = string.Empty;

            if(ServerTime.isServerTimeFetched)
            {
                Model.LastLevelOutcomeTime = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
            }

            Model.Save();
        }

        /// <summary>
        /// A missing model reads as not shown, so the HUD would offer the first-time popup.
        /// </summary>
        public bool IsFtuePopupShown()
        {
            if (Model == null)
            {
                LogIt.Error(this, "null Model. IsFtuePopupShown will return false.");
                return false;
            }

            return Model.FtuePopupShown;
        }

        public void SetFtuePopupShownToUserToTrue()
        {
            if (Model == null)
            {
                LogIt.Error(this, "null Model. We can't SetFtuePopupShownToUserToTrue.");
                return;
            }

            Model.FtuePopupShown = true;
            Model.Save();
        }

        public bool IsTimeRunningOutPopupShown()
        {
            if (Model == null)
            {
                LogIt.Error(this, "Unable to tell if IsTimeRunningOutPopupShown");
                return false;
            }

            return Model.RunningOutOfTimeShown;
        }

        public void SetTimeRunningOutPopupShownToTrue()
        {
            if (Model == null)
            {
                LogIt.Error(this, "Cannot SetTimeRunningOutPopupShownToTrue. Null Model.");
                return;
            }

            Model.RunningOutOfTimeShown = true;
        }




        #region Load Atlas

        /// <summary>
        /// Runs the atlas loading as a coroutine on this object, so the service must stay active
        /// until it finishes.
        /// </summary>
        public void LoadAtlasesBeforeMinimapScene(Action finishedCallback)
        {
            StartCoroutine(LoadAtlasesBeforeMinimapEvent("Minimap", finishedCallback));
        }

        IEnumerator LoadAtlasesBeforeMinimapEvent(string sceneName, Action callback)
        {
            // Waits one frame before reading the active event. With no active event, the routine
            // ends without dispatching the callback.
            yield return null;
            MinimapEventData currentEvent = MinimapEventManager.Instance.GetActiveEvent();

            if (currentEvent == null)
            {
                LogIt.Error(this, "null currentEvent");
                yield break;
            }

            if (currentEvent.TextureData != null)
            {
                HashSet<string> alreadyLoaded = new HashSet<string>();

                foreach (TextureIdAndFilename td in currentEvent.TextureData)
                {
                    // Duplicates are keyed by file name without folder or extension; for example,
                    // "a/foo.json" and "b/foo.txt" both become "foo" and load once.
                    string filenameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(td.Filename);

                    // eek!  Multiple wheel IDs can ref the same json files.  I know!  I was surprised by it as well!  Ignore duplicates.  And don't fricken get me started on the ID vs Filename nonsense ;}
                    if (alreadyLoaded.Contains(filenameWithoutExtension))
                    {
                        continue;
                    }

                    // Each atlas finishes loading before the next one starts, and a name is marked
                    // as loaded only after its download routine returns.
                    yield return DownloadAndLoadAtlas(filenameWithoutExtension);
                    
                    alreadyLoaded.Add(filenameWithoutExtension);
                }
            }
            
            callback.Dispatch();
        }

        IEnumerator DownloadAndLoadAtlas(string atlasName)
        {
            string fileUrl = string.Empty;

            fileUrl = "file://";

            string imageDownloadUrl = fileUrl + DownloadManager.Instance.GetLocalPath(atlasName + ".png");
            string dataDownloadUrl = fileUrl + DownloadManager.Instance.GetLocalPath(atlasName + ".txt");
            
            if (!string.IsNullOrEmpty(imageDownloadUrl) && !string.IsNullOrEmpty(dataDownloadUrl))
            {
                WWW wwwObject = new WWW(imageDownloadUrl);
                yield return wwwObject;
                Texture atlasImage = new Texture();
                string atlasData = string.Empty;

                if (wwwObject.error == null)
                {
                    atlasImage = wwwObject.texture;
                    LogIt.Garth(this, "Texture name: " + wwwObject.texture.name);
                }
                else
                {
                    LogIt.Error(this, "Not able to download from url :" + imageDownloadUrl + " Error :" + wwwObject.error);
                }

                // Each WWW is disposed after its texture or text has been taken.
                wwwObject.Dispose();


                wwwObject = new WWW(dataDownloadUrl);
                yield return wwwObject;


                if (wwwObject.error == null)
                {
                    atlasData = wwwObject.text;
                }
                else
                {
                    LogIt.Error(this, "Not able to download from url :" + dataDownloadUrl + " Error :" + wwwObject.error);
                }

                wwwObject.Dispose();

                if (atlasImage != null && !string.IsNullOrEmpty(atlasData))
                {
                    LogIt.Garth(this, "Loading atlas " + atlasName + ".png");
                    TPackManager.load(atlasData, atlasImage, atlasName + ".png");
                }

            }

        }

        #endregion

        #region Cheats

        /// <summary>
        /// Inspector context-menu cheat; it needs an active event, otherwise the completion only
        /// logs.
        /// </summary>
        [ContextMenu("Complete current event")]
        public void ContextCompleteCurrentEvent()
        {
            CompleteCurrentEvent();
        }

        /// <summary>
        /// Completes the current event first and then clears the model's minimap player data; the
        /// clear runs even when no event was active.
        /// </summary>
        [ContextMenu("Reset all events in player data")]
        public void ResetEventsCheat()
        {
            CompleteCurrentEvent();
            Model.CheatClearMinimapPlayerData();
        }

        #endregion Cheats
    }
}
