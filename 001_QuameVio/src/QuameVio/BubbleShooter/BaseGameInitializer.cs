using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Base to be used to define the initializer for level scenes.
    /// This component initializes the level scene on Start by calling InitializeGame.
    /// </summary>
    public abstract class BaseGameInitializer : MonoBehaviour
    {
        public const string levelIndexKey = "levelIndex";
        public const string levelFileNameKey = "levelFileName";
        public const string isTestingKey = "isTesting";
        public const string isMinimapKey = "isMinimap";

        /// <summary>
        /// Static, so values outlive scene loads and carry settings into the next level scene.
        /// Nothing here clears them.
        /// </summary>
        private static Dictionary<string, object> levelConfiguration
        {
            get
            {
                if (s_levelConfiguration == null)
                {
                    s_levelConfiguration = new Dictionary<string, object>();
                }

                return s_levelConfiguration;
            }
        }

        private static Dictionary<string, object> s_levelConfiguration;

        void Start()
        {
            InitializeGame();
        }

        public static void PlayLevel(string sceneName)
        {
            LoadingScreen.LoadLevel(sceneName);
        }

        /// <summary>
        /// Overwrites any earlier value for the key, and null is allowed.
        /// </summary>
        public static void SetLevelConfiguration(string key, object value)
        {
            if (!levelConfiguration.ContainsKey(key))
            {
                levelConfiguration.Add(key, null);
            }

            levelConfiguration[key] = value;
        }

        /// <summary>
        /// A missing key, a null value, or a value of another type all give defaultValue rather
        /// than an error.
        /// </summary>
        public static T GetLevelConfiguration<T>(string key, T defaultValue = default(T))
        {
            if (levelConfiguration.ContainsKey(key))
            {
                if (levelConfiguration[key] is T)
                {
                    return (T)levelConfiguration[key];
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Loads the scene to be instantiated along with the game itself
        /// </summary>
        protected abstract void InitializeGame();
    }
}
