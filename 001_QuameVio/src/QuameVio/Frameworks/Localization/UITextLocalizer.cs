/*
 * Writes the localized string for id into a UI Text on the same GameObject, upper-cased when
 * m_allCaps is set. The component is looked up on first use and cached.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Frameworks.Localization
{
	public class UITextLocalizer : BaseLocalizer
	{
		[SerializeField]
		bool	m_allCaps;
		
		Text	m_text;
		
		Text text
		{
			get
			{
				if (m_text == null)
				{
					m_text = GetComponent<Text>();
				}
				
				return m_text;
			}
		}

		protected override void RefreshText()
		{
			// A missing Text only produces a warning naming the object and its parent, so it can
			// be found in the hierarchy.
			if (text == null) {
				string parentName = transform.parent == null ? "null" : transform.parent.name;
				Debug.LogWarning("UITextLocalizer was not able to find a UnityEngine.UI.Text on " + name + " to localize. The parent of this GameObject is " + parentName);
				return;
			}
			
			if (m_allCaps)
			{
				text.text = Localization.GetText(id).ToUpper();
			}
			else
			{
				text.text = Localization.GetText(id);
			}
		}
	
		/// <summary>
		/// Runs in the editor when inspector values change, so edits to the id or to all caps show
		/// at once.
		/// </summary>
		void OnValidate()
		{
			RefreshText();
		}
	}
}
