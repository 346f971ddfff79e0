/*
 * Writes the localized string for id into the TextMesh on the same GameObject, looked up on first
 * use and cached.
 */
using UnityEngine;

namespace QuameVio.Frameworks.Localization
{
	public class TextMeshLocalizer : BaseLocalizer
	{
		TextMesh	m_text;

		TextMesh text
		{
			get
			{
				if (m_text == null)
				{
					m_text = GetComponent<TextMesh>();
				}
				
				return m_text;
			}
		}

		protected override void RefreshText()
		{
			text.text = Localization.GetText(id);
		}
	}
}
