/*
 * Chooses which bubble-shooter game to build for the level about to be played, creates it from one
 * of six prefabs and hands it the shared services, then starts it and reports load time.
 * InitializeGame first reads the level configuration values and settles a GameMode from either the
 * configuration or the level data. It then picks a prefab family: treasure-hunt prefabs for the
 * three treasure modes, regular prefabs for everything else. Every branch calls Init with the same
 * arguments, attaches the tutorial outside testing, and sets whether the goal popup shows before
 * StartGame runs. Load-time tracking is finished only after the game has started.
 */
using QuameVio.BubbleShooter;
using QuameVio.Utilites;
using UnityEngine;
using Sony;

namespace QuameVio.ZallaVan
{
    public class GameInitializer : BaseGameInitializer
    {
        /// <summary>
        /// Configuration key read below for a GameMode override. Its default is GameMode.regular,
        /// which is not in the override list and so never replaces the level data on a normal
        /// launch.
        /// </summary>
        public const string gameModeKey = "gameMode";
        public const string preGameBoosterActive_MegaSpinKey = "preGameBoosterActive_MegaSpin";
        public const string preGameBoosterActive_PlusBubblesKey = "preGameBoosterActive_PlusBubbles";
        public const string preGameBoosterActive_SpellCheckKey = "preGameBoosterActive_SpellCheck";

        /// <summary>
        /// The six prefabs form a grid of family (regular or treasure hunt) by layout (plain,
        /// scrolling, bonus), and each call to InitializeGame instantiates exactly one of them.
        /// </summary>
        [SerializeField] private RegularGame gamePrefab;
        [SerializeField] private RegularGame scrollingGamePrefab;
        [SerializeField] private RegularGame bonusModeGamePrefab;
        [SerializeField] private TreasureHuntGame treasureHuntGamePrefab;
        [SerializeField] private TreasureHuntGame treasureHuntScrollingGamePrefab;
        [SerializeField] private TreasureHuntGame treasureHuntBonusModeGamePrefab;
        [SerializeField] private Tutorial tutorial;

        [SerializeField] private PopupService popupService;
        [SerializeField] private SaveService saveService;
        [SerializeField] private MBZallaVanSocialService socialService;
        [SerializeField] private ZALLAVANPurchaseService purchaseService;
        [SerializeField] private LevelManager levelManager;
        [SerializeField] private AnimatorPopup connectingPopup;
        [SerializeField] private AdLoadingPopup adLoadingPopup;
        [SerializeField] private TreasureHuntItemDatabase treasureItemDatabase;
        [SerializeField] private HeartReplenishTimer heartTimer;
        [SerializeField] private Camera uiCamera;

        protected override void InitializeGame()
        {
            // Each call passes a default as its second argument, so a launch without overrides
            // gets level 0, not testing, not minimap, and a null file name.
            var levelIndex = GetLevelConfiguration(levelIndexKey, 0);
            var isTesting = GetLevelConfiguration(isTestingKey, false);
            var isMinimap = GetLevelConfiguration(isMinimapKey, false);
            var levelFileName = GetLevelConfiguration<string>(levelFileNameKey, null);

            // GameMode will be configuration value if requested by debugging, otherwise default to levelData
            var gameModeConfiguration = GetLevelConfiguration(gameModeKey, GameMode.regular);

            // Testing and minimap launches take the configured mode as is, without calling
            // levelManager.Load. A normal launch reads the mode from the level data at levelIndex.
            var gameMode = isTesting || isMinimap
                ? gameModeConfiguration
                : levelManager.Load(levelIndex).gameMode;
            
            // use config gameMode if request comes from debug mode
            var useDebugGameMode = gameModeConfiguration == GameMode.treasureScrolling ||
                                   gameModeConfiguration == GameMode.treasureHunt ||
                                   gameModeConfiguration == GameMode.bonusMode;
                
            // Only treasureScrolling, treasureHunt and bonusMode in the configuration override the
            // level data on a normal launch; treasureBonus or regular there leave the level's own
            // mode. For example, a normal launch of a regular level with gameMode configured as
            // bonusMode ends up as bonusMode.
            gameMode = useDebugGameMode ? gameModeConfiguration : gameMode;
            
            // initialize the rest of the game
            Game game = null;

            // The three treasure modes use TreasureHuntGame prefabs, and every other mode,
            // including bonusMode and regular, uses RegularGame prefabs.
            if (gameMode == GameMode.treasureHunt ||
                gameMode == GameMode.treasureBonus ||
                gameMode == GameMode.treasureScrolling)
            {
                // Inside this branch gameMode is one of the three treasure modes. So treasureBonus
                // takes the treasure bonus prefab, treasureScrolling the treasure scrolling
                // prefab, and treasureHunt the plain treasure prefab.
                switch (gameMode)
                {
                    case GameMode.bonusMode:
                    case GameMode.treasureBonus:

                        var treasureBonusHuntGame =
                            Instantiate(treasureHuntBonusModeGamePrefab);
                        // All six branches pass the same argument list, so a change to Init's
                        // parameters touches every one of them.
                        treasureBonusHuntGame.Init(levelIndex, levelFileName, isTesting,
                            saveService, popupService, socialService, purchaseService, heartTimer,
                            levelManager, uiCamera, connectingPopup, adLoadingPopup, treasureItemDatabase, tutorial);
                        game = treasureBonusHuntGame;
                        // The tutorial is bound to the new game only outside testing, although it
                        // is still passed to Init in both cases.
                        if (!isTesting)
                        {
                            tutorial.Init(treasureBonusHuntGame);
                        }

                        break;
                    case GameMode.treasureScrolling:
                    default:

                        var treasureScrollingHuntGame =
                            Instantiate(treasureHuntScrollingGamePrefab);
                        treasureScrollingHuntGame.Init(levelIndex, levelFileName, isTesting,
                            saveService, popupService, socialService, purchaseService, heartTimer,
                            levelManager, uiCamera, connectingPopup, adLoadingPopup, treasureItemDatabase, tutorial);
                        if (!isTesting)
                        {
                            tutorial.Init(treasureScrollingHuntGame);
                        }

                        game = treasureScrollingHuntGame;

                        break;
                    case GameMode.regular:
                    case GameMode.treasureHunt:

                        var regularTreasureHuntGame =
                            Instantiate(treasureHuntGamePrefab);
                        regularTreasureHuntGame.Init(levelIndex, levelFileName, isTesting,
                            saveService, popupService, socialService, purchaseService, heartTimer,
                            levelManager, uiCamera, connectingPopup, adLoadingPopup, treasureItemDatabase, tutorial);
                        game = regularTreasureHuntGame;
                        if (!isTesting)
                        {
                            tutorial.Init(regularTreasureHuntGame);
                        }

                        break;
                }

                // Treasure-hunt games show the goal popup, while the else branch turns it off for
                // regular games. It is set once the game exists, so it applies to whichever prefab
                // was chosen.
                game.zallavanBubbleShooter.ShowGoalPopup = true;
            }
            else
            {
                // Here gameMode is any mode other than the three treasure modes. bonusMode gets
                // the bonus prefab, regular gets the plain prefab, and any other value falls
                // through to default and gets the scrolling prefab.
                switch (gameMode)
                {
                    case GameMode.bonusMode:
                    case GameMode.treasureBonus:

                        var bonusModeGame = Instantiate(bonusModeGamePrefab);
                        bonusModeGame.Init(levelIndex, levelFileName, isTesting,
                            saveService, popupService, socialService, purchaseService, heartTimer,
                            levelManager, uiCamera, connectingPopup, adLoadingPopup, treasureItemDatabase, tutorial);
                        if (!isTesting)
                        {
                            tutorial.Init(bonusModeGame);
                        }

                        game = bonusModeGame;

                        break;
                    case GameMode.treasureScrolling:
                    default:

                        var scrollingGame = Instantiate(scrollingGamePrefab);
                        scrollingGame.Init(levelIndex, levelFileName, isTesting,
                            saveService, popupService, socialService, purchaseService, heartTimer,
                            levelManager, uiCamera, connectingPopup, adLoadingPopup, treasureItemDatabase, tutorial);
                        if (!isTesting)
                        {
                            tutorial.Init(scrollingGame);
                        }

                        game = scrollingGame;

                        break;
                    case GameMode.regular:
                    case GameMode.treasureHunt:

                        var regularGame = Instantiate(gamePrefab);
                        regularGame.Init(levelIndex, levelFileName, isTesting,
                            saveService, popupService, socialService, purchaseService, heartTimer,
                            levelManager, uiCamera, connectingPopup, adLoadingPopup, treasureItemDatabase, tutorial);
                        if (!isTesting)
                        {
                            tutorial.Init(regularGame);
                        }

                        game = regularGame;

                        break;
                }

                game.zallavanBubbleShooter.ShowGoalPopup = false;
            }

            // Started only after Init, tutorial binding and the goal-popup flag are all in place.
            game.StartGame();

            // Track the load time if in monitor
            PerformanceCounter.TrackLoadTimeResult loadTimeResult;
            LoadType? loadType = null;
            // Map launches are checked first. If both the MAP_GAME and CRUISE_GAME timers are
            // running, only the MAP_GAME one is finished and reported; with neither running,
            // nothing is sent.
            if (PerformanceCounter.IsTrackingLoadTime(LoadType.MAP_GAME.ToString()))
            {
                loadType = LoadType.MAP_GAME;
            }
            else if (PerformanceCounter.IsTrackingLoadTime(LoadType.CRUISE_GAME.ToString()))
            {
                loadType = LoadType.CRUISE_GAME;
            }

            if (loadType.HasValue)
            {
                loadTimeResult = PerformanceCounter.FinishTrackingLoadTime(loadType.Value.ToString());
                // levelIndex is zero-based, so the reported level is one higher; for example,
                // index 4 is reported as level 5.
                Analytics.Load_Track(loadType.Value, loadTimeResult.elapsedTime, game.levelIndex + 1);
            }
        }
    }
}
