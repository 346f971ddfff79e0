/*
 * Base for components that show localized content for an id. Subclasses implement RefreshText,
 * which runs on Start, whenever the global language-change event fires, and whenever id is
 * assigned through the property. Subscribing in Start and unsubscribing in OnDestroy stops the
 * static event from holding destroyed components.
 */
using UnityEngine;

namespace QuameVio.Frameworks.Localization
{
	public abstract class BaseLocalizer : MonoBehaviour
	{
		[SerializeField]
		string	m_id;

		public string id 
		{
			get { return m_id; }

			set
			{
				m_id = value;
				
				RefreshText();
			}
		}
		
		protected virtual void Start()
		{
			Localization.LanguageChangeEvent += OnLanguageChanged;
			RefreshText();
		}

		protected virtual void OnLanguageChanged()
		{
			RefreshText();
		}

		protected virtual void OnDestroy()
		{
			Localization.LanguageChangeEvent -= OnLanguageChanged;
		}

		protected abstract void RefreshText();
	}
}
