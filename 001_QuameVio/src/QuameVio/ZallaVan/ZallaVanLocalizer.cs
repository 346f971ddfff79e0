/*
 * Sets the localized string for id on a UI Text, a TextMesh, or both, whichever are on the same
 * object.
 */
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
	public class ZallaVanLocalizer : BaseLocalizer
	{
		Text text;
		TextMesh textMesh;

		protected override void Start ()
		{
			text = GetComponent<Text>();
			textMesh = GetComponent<TextMesh> ();
			base.Start ();
		}

		protected override void RefreshText ()
		{
			if (text) 
			{
				text.text = Localization.GetText (id);
			}
			if (textMesh)
			{
				textMesh.text = Localization.GetText (id);
			}
		}
	}
}
