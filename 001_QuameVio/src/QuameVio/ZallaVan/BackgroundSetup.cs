/*
 * Picks the scene background from the level configuration values "levelIndex" and "isMinimap". For
 * the minimap it loads a texture asynchronously from Resources. That load falls back to the
 * database background of level 1's world when the path is empty or the asset does not load. For a
 * level index below 9000 it sets the world's background and requests the world's music. The music
 * arrives through a callback, which stores the clip in static fields and plays it unless stopMusic
 * is set. Index 9000 and above sets nothing here.
 */
using System.Collections;

using QuameVio.BubbleShooter;

using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class BackgroundSetup : MonoBehaviour
    {
        /// <summary>
        /// Static, so the last loaded clip stays readable across scenes and instances.
        /// </summary>
        public static AudioClip backgroundMusic;
        public static float backgroundMusigVolume;

        /// <summary>
        /// Read only when music finishes loading, so setting it afterwards does not stop a clip
        /// that is already playing.
        /// </summary>
        public static bool stopMusic = false;

        public LocalLevelDatabase m_levelDatabase;
        public MeshRenderer m_textureToSet;

        [SerializeField]
        private string m_cruiseShipBackgroundResourcesPath = "Background_Ship";
        
        void Awake() {
            int levelIndex = BaseGameInitializer.GetLevelConfiguration<int>("levelIndex", 0);
            bool isMinimap = BaseGameInitializer.GetLevelConfiguration<bool>("isMinimap", false);

            Texture2D backgroundTexture = null;
            // Reset to 0.8 on every Awake, whatever branch follows.
            backgroundMusigVolume = 0.8f;
            
            if(isMinimap) {
                StartCoroutine(CruiseShipLoadBackgroundRoutine());
            } else if (levelIndex < 9000) {
                int worldIndex = LocalLevelDatabase.GetWorldIndex(levelIndex);    

                backgroundTexture = m_levelDatabase.GetBackground(worldIndex);
                m_textureToSet.material.SetTexture("_MainTex", backgroundTexture);

                m_levelDatabase.GetBackgroundMusic(worldIndex, OnBackgroundMusicLoaded);
            }
        }

        private IEnumerator CruiseShipLoadBackgroundRoutine() {
            LogIt.Garth(this, "Loading the Cruise Ship background.");

            if (m_textureToSet == null) {
                LogIt.Warn(this, "No m_textureToSet.");
                yield break;
            }

            if (string.IsNullOrEmpty(m_cruiseShipBackgroundResourcesPath)) {
                LogIt.Error(this, "Missing resources path to the cruise ship background");
                // Fallback background is the world that contains level index 1.
                int fallbackWorldIndex = LocalLevelDatabase.GetWorldIndex(1);    
                Texture2D fallbackBackgroundTexture = m_levelDatabase.GetBackground(fallbackWorldIndex);
                m_textureToSet.material.SetTexture("_MainTex", fallbackBackgroundTexture);
                yield break;
            }

            var startTime = Time.realtimeSinceStartup;
            ResourceRequest loadRequest = Resources.LoadAsync<Texture2D>(m_cruiseShipBackgroundResourcesPath);
            // Yields until the asynchronous Resources load completes.
            yield return loadRequest;

            Texture2D backgroundTexture = loadRequest.asset as Texture2D;
            // A missing asset, or one that is not a Texture2D, gives null here and takes the
            // fallback path.
            if (backgroundTexture != null) {
                m_textureToSet.material.SetTexture("_MainTex", backgroundTexture);
            } else {
                int fallbackWorldIndex = LocalLevelDatabase.GetWorldIndex(1);    
                Texture2D fallbackBackgroundTexture = m_levelDatabase.GetBackground(fallbackWorldIndex);
                m_textureToSet.material.SetTexture("_MainTex", fallbackBackgroundTexture);
                yield break;
            }

            // Timing is logged only on success, because the fallback path exits early.
            var elapsedSeconds = Time.realtimeSinceStartup - startTime;
            LogIt.Garth(this, "Cruise Event background loading took " + elapsedSeconds + " seconds.");
        }

        private void OnBackgroundMusicLoaded(AudioClip bgm) {
            // A null clip is ignored, leaving any earlier static clip in place.
            if (bgm == null) return;

            backgroundMusic = bgm;

            if (!stopMusic)
            {
                AudioManager.instance.PlayBackgroundMusic(bgm, 0.8f);
            }
        }
    }
}
