/*
 * Shows a one-shot animated banner and rewrites its text each time letter is set, so setting 'E'
 * displays NO E's.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;


namespace QuameVio.ZallaVan {
    public class IncorrectVowelBanner : AnimatorOneShotAnimation {
        [SerializeField]
        Text textMesh;

        char m_letter;
        public char letter {
            get { return m_letter; }
            set {
                m_letter = value;
                textMesh.text = "NO " + m_letter +"'s";
            }
        }
    }
}
