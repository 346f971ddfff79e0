/*
 * Declares each scene once as a name plus a project asset path, so loads and checks such as
 * SceneTracker's use one spelling. GetScenePaths and GetScenes list the same five scenes in the
 * same order, leaving out LevelEditor, and must be kept in step when scenes change.
 */
using QuameVio.ZallaVan;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.ZallaVan
{
    /// <summary>
    /// Central list of scene names and asset paths. Scenes without an explicit path are assumed to
    /// live under Assets/ZallaVan/Scenes/.
    /// </summary>
    public class Scenes
    {
        public static readonly Scene Title = new Scene("Title");
        public static readonly Scene WorldMap = new Scene("WorldMap");
        public static readonly Scene Gameplay = new Scene("Gameplay");
        public static readonly Scene LevelEditor = new Scene("LevelEditor");
        public static readonly Scene EmptyScene = new Scene("EmptyScene");
        public static readonly Scene Minimap = new Scene("Minimap", "Assets/QuameVio/Minimap/Minimap.unity");

        /// <summary>
        /// Inside Scenes, this nested type hides UnityEngine.SceneManagement.Scene, so Scene here
        /// means this class.
        /// </summary>
        public class Scene
        {
            private const string SCENE_LOCATION = "Assets/ZallaVan/Scenes/";
            private const string SUFFIX = ".unity";

            public Scene(string name)
            {
                // For example, "Gameplay" becomes "Assets/ZallaVan/Scenes/Gameplay.unity".
                this.Name = name;
                this.Path = SCENE_LOCATION + Name + SUFFIX;
            }

            public Scene(string name, string path)
            {
                this.Name = name;
                this.Path = path;
            }

            public string Name { get; private set; }
            public string Path { get; private set; }
        }

        public static string[] GetScenePaths()
        {
            // Each call returns a new array, so a caller may change it without affecting others.
            string[] scenes = new string[] { Scenes.Title.Path, Scenes.WorldMap.Path, Scenes.Gameplay.Path, Scenes.EmptyScene.Path, Scenes.Minimap.Path };
            return scenes;
        }

        public static Scene[] GetScenes()
        {
            Scene[] scenes = new Scene[] { Scenes.Title, Scenes.WorldMap, Scenes.Gameplay, Scenes.EmptyScene, Scenes.Minimap };
            return scenes;
        }
    }
}
