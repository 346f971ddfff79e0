/*
 * Fills a world-introduction popup with the world's image and name and picks one of two character
 * figures from the world's index.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.Maps;

namespace QuameVio.ZallaVan
{
    public class NewWorldPopup : ConfirmPopup
    {
        #region Inspector Variables
#pragma warning disable 649 // Assigned via Inspector
        [SerializeField] private Text m_headerText;
        [SerializeField] private RawImage m_image;
        [SerializeField] private GameObject m_dog;
        [SerializeField] private GameObject m_cat;
#pragma warning restore 649
        #endregion

        #region Defines
        const string welcomeText = "";
        #endregion

        #region Public Members
        public void SetNewWorldPopup(string newWorldName, Texture newWorldImage, int index)
        {
            m_image.texture = newWorldImage;

            // The header is the welcomeText constant followed by the world name.
            m_headerText.text = welcomeText + newWorldName;

            // Assumes a zig-zag pattern of worlds
            if (index % 2 == 0)
            {
                // Even indices show the cat and odd ones the dog: index 2 gives the cat, index 3
                // the dog.
                m_cat.SetActive(true);
                m_dog.SetActive(false);
            }
            else
            {
                m_cat.SetActive(false);
                m_dog.SetActive(true);
            }
        }
		#endregion
    }
}
