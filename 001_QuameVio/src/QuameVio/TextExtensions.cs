using UnityEngine.UI;

namespace QuameVio
{
	public static class TextExtensions
	{
		public static void UpdateText(this Text text, string value)
		{
			if (text != null && text.text != value)
			{
				text.text = value;
			}
		}

		// Lets the text shrink within its font size so a long translation still fits its box.
		public static void UpdateTextScale(this Text text)
		{
			if (text != null)
			{
				text.resizeTextForBestFit = true;
			}
		}
	}
}
