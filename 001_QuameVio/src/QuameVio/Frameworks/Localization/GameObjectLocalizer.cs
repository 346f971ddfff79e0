/*
 * Localizes by switching GameObjects instead of text. For the current language, each entry whose
 * language matches is activated and every other entry is deactivated.
 */
using System;
using UnityEngine;

namespace QuameVio.Frameworks.Localization
{
	public class GameObjectLocalizer : BaseLocalizer
	{
		[Serializable]
		struct LocalizedImage
		{
			public string language;
			public GameObject gameObjectToUse;
		}

		[SerializeField]
		LocalizedImage[] m_localizedImages;

		protected override void RefreshText()
		{
			// An empty array is a setup error: it is logged and no object's active state changes.
			if (m_localizedImages.Length > 0)
			{
				bool foundLanguage = false;
				
				string currentLanguage = Localization.GetLanguage();
				
				for (int i = 0; i < m_localizedImages.Length; ++i)
				{
					// Several entries with the same language would all be activated.
					if(m_localizedImages[i].language == currentLanguage)
					{
						m_localizedImages[i].gameObjectToUse.SetActive(true);
						foundLanguage = true;
					}
					else
					{
						m_localizedImages[i].gameObjectToUse.SetActive(false);
					}
				}
				
				// With no match, the loop has deactivated everything, so after logging, the first
				// entry is shown as a fallback. For example, entries en and fr under language de
				// activate the en object.
				if(foundLanguage == false)
				{
					Debug.LogError(this.GetType() + "::RefreshText() - Language not supported.  Language - " + currentLanguage + ". On GameObject - " + this.gameObject.name);
					m_localizedImages[0].gameObjectToUse.SetActive(true);
				}
			}
			else
			{
				Debug.LogError(this.GetType() + "::RefreshText() - Script is not setup correctly. On GameObject - " + this.gameObject.name);
			}
		}
	}
}
