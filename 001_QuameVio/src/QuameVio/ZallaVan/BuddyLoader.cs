/*
 * Finds the configured buddy whose name matches BuddyManager.currentBuddyName, initializes its
 * animation on first use and returns it. It returns null when no name matches.
 */
using UnityEngine;
using SmoothMoves;

namespace QuameVio.ZallaVan
{
    [System.Serializable]
    public class Buddy
    {
        public string buddyName;
        public BoneAnimation boneAnimationPrefab;
        public Transform animationPlacement;

        public BuddyAnimation buddyAnimation;

        public void Initialize()
        {
            // The isInitialized check keeps repeated loads from instantiating the bone prefab
            // again; with no animation assigned, nothing happens.
            if (buddyAnimation != null && !buddyAnimation.isInitialized)
            {
                buddyAnimation.Initialize(boneAnimationPrefab, animationPlacement);
            }
        }
    }

    public class BuddyLoader : MonoBehaviour
    {
        [SerializeField]
        protected Buddy[] buddyArray;

        public BuddyAnimation LoadBuddyAnimation()
        {
            int index = 0;
            // The first matching entry wins if names repeat.
            for (; index < buddyArray.Length; index++)
            {
                if (buddyArray[index].buddyName == BuddyManager.currentBuddyName)
                {
                    break;
                }
            }

            if (index >= buddyArray.Length)
            {
                return null;
            }

            buddyArray[index].Initialize();
            return buddyArray[index].buddyAnimation;
        }
    }
}
