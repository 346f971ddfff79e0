/*
 * Popup showing a letter and its count; setting either property rebuilds the message from both
 * current values, and setting letter also fills the letter text.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan{
	public class GoodLetterBanner : AnimatorPopup {
		[SerializeField] Text letterText;
		[SerializeField] Text messageText;

		private char m_letter;
		private int m_count;

		public char letter { 
			get {
				return m_letter;
			} 
			set{
				m_letter = value;
				letterText.text = m_letter.ToString();
				SetText();
			} 
		}

		public int count { 
			get {
				return m_count;
			} 
			set{
				m_count = value;
				SetText();
			} 
		}

		private void SetText(){
			// Count 2 with letter 'E' gives "2 E'S"; a count of 0 or 1 gives "1 E".
			if (count > 1) {
				messageText.text = count + " " + letter + "'S";
			} else {
				messageText.text = "1 " + letter;
			}
		}
	}
}
