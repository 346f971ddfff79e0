/*
 * Confirm popup that announces a world's treasure set is complete, showing the world name and the
 * world's treasure sprites.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
    using BubbleShooter;

    public class CollectionCompletePopup : ConfirmPopup
    {
        [SerializeField]
        protected Text collectionText;
        [SerializeField]
        protected Image[] itemImages;

        public void SetWorldName(string _worldName)
        {
            collectionText.text = "You found all of the treasures for " + _worldName + "!\n\nGo to your collection, and receive a reward!";
        }

        /// <summary>
        /// Copies exactly four sprites, so both itemImages and the treasure array need at least
        /// four entries.
        /// </summary>
        public void SetWorldImages(TreasureData[] _treasuresInWorld)
        {
            for (int i = 0; i < 4; ++i)
            {
                itemImages[i].sprite = _treasuresInWorld[i].itemTexture;
            }
        }
    }
}
