/*
 * Hands the title screen its popup, save and social services from serialized references when the
 * object wakes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class TitleScreenInitializer : MonoBehaviour
    {
        [SerializeField]
        private TitleScreen titleScreen;
        [SerializeField]
        private QuameVio.BubbleShooter.PopupService popupService;
        [SerializeField]
        private SaveService saveService;
        [SerializeField]
        private MBZallaVanSocialService socialService;

        /// <summary>
        /// Runs in Awake, before any Update, so TitleScreen.Init has set up its services before
        /// TitleScreen.Update reads them.
        /// </summary>
        protected virtual void Awake()
        {
            titleScreen.Init(popupService, saveService, socialService);
        }

        /// <summary>
        /// Diagnostic coroutine: after three seconds it logs each world's level count and start and
        /// end indexes, then, after the end of the frame, logs the world index computed for each
        /// level from 0 to 199.
        /// </summary>
        IEnumerator WaitThenDebug()
        {
            yield return new WaitForSeconds(3);

            int levelsPerWorld = 0;
            int startLevel = 0;
            int endLevel = 0;
            int worldCount = LocalLevelDatabase.instance.WorldCount();

            for (int i = 0; i < worldCount; ++i)
            {
                levelsPerWorld = LocalLevelDatabase.GetNumberOfLevelsInWorld(i);
                LocalLevelDatabase.GetWorldLevelIndexes(i, out startLevel, out endLevel);
                Debug.LogWarning("world " + i + ". levelsPerWorld = " + levelsPerWorld + ". startLevel = " + startLevel + ". endLevel = " + endLevel);
            }

            yield return new WaitForEndOfFrame();
            for (int level = 0; level < 200; ++level)
            {
                int worldIndex = LocalLevelDatabase.GetWorldIndex(level);
                Debug.LogWarning("level = " + level + ". world = " + worldIndex);
            }
        }
    }
}
