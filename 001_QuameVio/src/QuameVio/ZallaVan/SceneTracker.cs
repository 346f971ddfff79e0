/*
 * Keeps static facts about the scene being left, captured just before LoadingScreen loads the next
 * one, so the next scene can read how the last gameplay ended. A persistent SceneTracker created
 * at startup subscribes to PreLoadLevelEvent. When the scene being left is Gameplay, it copies the
 * level index, win state, first-win state and collected treasure from that scene's Game.
 */
using QuameVio.BubbleShooter;
using QuameVio.ZallaVan;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.ZallaVan
{
    public class SceneTracker : MonoBehaviour
    {
        private static string s_lastSceneName;
        public static string lastSceneName
        {
            get
            {
                return s_lastSceneName;
            }
        }

        public static bool wasLastSceneGameplay
        {
            get
            {
                return s_lastSceneName == Scenes.Gameplay.Name;
            }
        }

        /// <summary>
        /// -1 means no gameplay scene has been left yet in this run.
        /// </summary>
        private static int s_lastPlayedLevelIndex = -1;
        public static int lastPlayedLevelIndex
        {
            get
            {
                return s_lastPlayedLevelIndex;
            }
        }

        private static string s_collectedTreasureId;
        public static string collectedTreasureId
        {
            get
            {
                return s_collectedTreasureId;
            }
        }

        private static bool s_didWin;
        public static bool didWin
        {
            get
            {
                return s_didWin;
            }
        }

        private static bool s_isFirstTimeWin;
        public static bool isFirstTimeWin
        {
            get
            {
                return s_isFirstTimeWin;
            }
        }

        private static bool s_didCollectTreasure;
        public static bool didCollectTreasure
        {
            get
            {
                return s_didCollectTreasure;
            }
        }

        private void Start()
        {
            LoadingScreen.PreLoadLevelEvent += OnPreLoad;
        }

        private void OnDestroy()
        {
            LoadingScreen.PreLoadLevelEvent -= OnPreLoad;
        }

        private void OnPreLoad()
        {
            // This is read before the new scene loads, so it names the scene being left, not the
            // one about to open.
            s_lastSceneName = SceneManager.GetActiveScene().name;
            // Leaving any other scene updates only lastSceneName; the level, win and treasure
            // values keep the previous gameplay's data.
            if (wasLastSceneGameplay)
            {
                Game game = GameObject.FindObjectOfType<Game>();
                // Unity's bool conversion is false for a missing or destroyed Game, and then
                // nothing else is updated.
                if (game)
                {
                    s_lastPlayedLevelIndex = game.levelIndex;
                    s_didWin = game.zallavanBubbleShooter.bubbleShooter.IsGameWon();
                    // Taken from hasBeatenBefore as it reads at this moment, independently of
                    // didWin.
                    s_isFirstTimeWin = !game.hasBeatenBefore;

                    // Both treasure fields are reset whenever a Game is found, so a level without
                    // treasure clears treasure left from an earlier one.
                    TreasureHuntGame treasureHuntgame = game as TreasureHuntGame;
                    if (treasureHuntgame != null && treasureHuntgame.treasureCollected != null)
                    {
                        s_didCollectTreasure = true;
                        s_collectedTreasureId = treasureHuntgame.treasureCollected;
                    }
                    else
                    {
                        s_didCollectTreasure = false;
                        s_collectedTreasureId = null;
                    }
                }
            }
        }

        /// <summary>
        /// With no load type given, Unity runs this after the first scene loads, creating one
        /// tracker that survives scene changes.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void CreateInternetChecker()
        {
            GameObject go = new GameObject("SceneTracker");
            go.AddComponent<SceneTracker>();
            DontDestroyOnLoad(go);
        }
    }
}
