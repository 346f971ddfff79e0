/*
 * Starts gameplay levels by writing configuration keys and loading the gameplay scene. PlayLevel
 * first reports a level-start event through two analytics calls using a 1-based level number. It
 * then takes the game mode from the local level database, may lower it to regular, and starts a
 * load-time counter. PlayMinimapLevel loads the level file first and takes the mode from that
 * data, without sending analytics. Both set their configuration before calling
 * BaseGameInitializer.PlayLevel.
 */
using UnityEngine;
using Sony;
using QuameVio.BubbleShooter;
using QuameVio.Utilites;

namespace QuameVio.ZallaVan
{
    public class LevelLoader : MonoBehaviour
    {

        public static void PlayLevel(int levelIndex, SaveService saveService, LocalLevelDatabase localLevelDatabase, TreasureHuntItemDatabase treasureHuntItemDatabase)
        {
            string levelStateEventName = "levelStarted";
            var customEvent = new System.Collections.Generic.Dictionary<string, object>();
            // Analytics get the 1-based number, so levelIndex 0 is reported as 1; the
            // configuration stores the 0-based index.
            customEvent.Add("currentLevelNumber", levelIndex + 1);
            Sony.Analytics.Custom_Event(levelStateEventName, customEvent);
            var swrveNamedEvent = new System.Collections.Generic.Dictionary<string, string>();
            swrveNamedEvent.Add("levelNumber", (levelIndex + 1).ToString());
            Sony.Analytics.SwrveNamedEvent(levelStateEventName, swrveNamedEvent);

            LevelInfo levelInfo = localLevelDatabase.GetLevelInfo(levelIndex);
            TreasureData treasureData = treasureHuntItemDatabase.GetTreasureData(levelIndex);

            BaseGameInitializer.SetLevelConfiguration("levelIndex", levelIndex);

            GameMode gameMode = levelInfo.gameMode;

            // There are two ways to fall back to regular. A positive TURN_OFF_TREASURE_LEVELS
            // constant forces every level to regular. Otherwise, a treasure-hunt level whose
            // treasure the player already holds is played as regular; one with no treasure data
            // keeps treasureHunt.
            if (GameConstants.ints["TURN_OFF_TREASURE_LEVELS"] > 0)
            {
                gameMode = GameMode.regular;
            }
            
            if (gameMode == GameMode.treasureHunt &&
                treasureData != null &&
                saveService.playerData.HasTreasure(treasureData.treasureId)
                )
            {
                gameMode = GameMode.regular;
            }

            BaseGameInitializer.SetLevelConfiguration("gameMode", gameMode);
            // Indexes above 9000 are tracked under the cruise load type; all others, including
            // 9000, are tracked under the map load type.
            if (levelIndex > 9000)
            {
                PerformanceCounter.StartTrackingLoadTime(Sony.LoadType.CRUISE_GAME.ToString());
            }
            else
            {
                PerformanceCounter.StartTrackingLoadTime(Sony.LoadType.MAP_GAME.ToString());
            }
            BaseGameInitializer.SetLevelConfiguration("isMinimap", false);
            BaseGameInitializer.PlayLevel(Scenes.Gameplay.Name);
        }

        public static void PlayMinimapLevel(string levelFilename, int levelZeroBasedIndex)
        {
            LogIt.Warn("LevelLoader", "Not sending startLevel analytics for minimap!");
            // If the file cannot be loaded, it logs an error and returns before any configuration
            // is written.
            var levelData = QuameVio.BubbleShooter.LevelLoader.Instance.LoadFromDownloadManager(levelFilename);
            if (levelData == null)
            {
                LogIt.Error("LevelLoader", "Cannot load lData " + levelFilename);
                return;
            }
            GameMode gameMode = GetGameModeFromLevelData(levelData);
            BaseGameInitializer.SetLevelConfiguration("gameMode", gameMode);
            BaseGameInitializer.SetLevelConfiguration("levelIndex", levelZeroBasedIndex);
            BaseGameInitializer.SetLevelConfiguration("isMinimap", true);
            BaseGameInitializer.SetLevelConfiguration("levelFileName", levelFilename);
            BaseGameInitializer.PlayLevel(Scenes.Gameplay.Name);
        }

        /// <summary>
        /// After logging an error, falls back to scrolling when the data is not a LevelData.
        /// </summary>
        static GameMode GetGameModeFromLevelData(ILevelData lData)
        {
            LevelData castedData = lData as LevelData;
            if (castedData != null)
            {
                return castedData.GameMode;
            }
            LogIt.Error("LevelLoader", "Error getting GameMode from lData " + lData);
            return GameMode.scrolling;
        }
    }
}
