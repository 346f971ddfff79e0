/*
 * One-shot banner where setting letter writes it to one Text and a message to the other, e.g. 'Q'
 * gives "Q" and "NO Q's".
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan{
	public class BadLetterBanner : AnimatorOneShotAnimation {

		[SerializeField] Text letterText;
		[SerializeField] Text messageText;

		private char m_letter;

		public char letter { 
			get {
				return m_letter;
			} 
			set{
				m_letter = value;
				letterText.text = m_letter.ToString();
				messageText.text = "NO "  + m_letter + "'s";
			} 
		}
	}
}
