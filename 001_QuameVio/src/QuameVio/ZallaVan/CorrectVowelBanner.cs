/*
 * One-shot banner whose text is rebuilt from letter and count whenever either is set, so each
 * setter uses the other's latest value.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan{
	public class CorrectVowelBanner : AnimatorOneShotAnimation {

		[SerializeField] Text textMesh;

		private char m_letter;
		private int m_count;

		public char letter{ 
			set{ 
				m_letter = value;
				SetText();
			}
			get{
				return m_letter;
			}
		}

		public int count{ 
			set{ 
				m_count = value;
				SetText();
			}
			get{
				return m_count;
			}
		}

		private void SetText(){
			// Count 3 with letter 'A' gives "3 A's AVAILABLE!"; any count up to 1, even 0, gives
			// "1 A AVAILABLE!".
			if(count > 1){
				textMesh.text = count + " " + letter + "'s AVAILABLE!";
			}else{
				textMesh.text = "1 " + letter + " AVAILABLE!";
			}
		}
	}
}
