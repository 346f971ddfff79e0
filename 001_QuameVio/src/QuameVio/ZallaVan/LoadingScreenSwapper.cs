/*
 * Each time it is enabled, loads the dog and cat loading textures from Resources once and keeps
 * them. It then shows the one matching the current buddy, and any name other than dogName shows
 * the cat image. The texture is reassigned only when the buddy has changed since the last enable.
 * On destroy it asks Resources to unload unused assets.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
	public class LoadingScreenSwapper : MonoBehaviour
	{
		[SerializeField]
		private RawImage bgImage;

		[SerializeField]
		private string m_dogBgImagePath = "Loading/Dog_Loading";

		[SerializeField]
		private string m_catBgImagePath = "Loading/Cat_Loading";

		private string m_loadedBGKey;
		private Texture2D m_loadedCatBG = null;
		private Texture2D m_loadedDogBG = null;

		public void OnEnable()
		{
			if (m_loadedDogBG == null) {
				m_loadedDogBG = Resources.Load<Texture2D>(m_dogBgImagePath);
			}
			
			if (m_loadedCatBG == null) {
				m_loadedCatBG = Resources.Load<Texture2D>(m_catBgImagePath);
			}

			if (m_loadedBGKey == null || m_loadedBGKey != BuddyManager.currentBuddyName)
			{
				m_loadedBGKey = BuddyManager.currentBuddyName;
				bgImage.texture = null;

				if (BuddyManager.currentBuddyName == BuddyManager.dogName) {
					bgImage.texture = m_loadedDogBG;
				} else {
					bgImage.texture = m_loadedCatBG;
				}
			}
		}

        private void OnDestroy() {
            Resources.UnloadUnusedAssets();
        }
	}
}
