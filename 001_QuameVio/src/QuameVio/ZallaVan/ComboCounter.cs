/*
 * Assigning combo updates the number text and the animator, but only when the value changes and is
 * above 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan{
	public class ComboCounter : MonoBehaviour {

		[SerializeField] Text numberText;
		public Animator animator;
		public string newScoreParam;
		public string streakParam;

		int m_combo;

		public int combo{ 
			get{ 
				return m_combo;
			}
			set{ 
				int temp = m_combo;
				m_combo = value;

				if (temp != m_combo) {
					// E.g. going from 1 to 3 shows "3", sets streakParam to 3 and fires
					// newScoreParam; falling to 0 or 1 only stores the value.
					if (m_combo > 1) {
						numberText.text = m_combo.ToString ();
						animator.SetInteger (streakParam,m_combo);
						animator.SetTrigger (newScoreParam);
					} 
				}
			}
		}
	}
}
