/*
 * Drives one letter slot of a word board. It shows a guessed letter in gray, and it reveals a
 * letter through a delayed coroutine that flashes the child sprite, plays a sound and then writes
 * the letter in black. Reveal marks the block revealed at once, but isRevealing stays true until
 * the coroutine ends, so callers can poll it to learn when the animation has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
    public class LetterBlock : MonoBehaviour 
    {
        #region fields 
        [SerializeField]
        private GameObject m_highlightGameObject;

        private Text text;
        private SpriteRenderer spriteRenderer;

        public AudioClip revealSfx;
        public GameObject revealEffect;
        public GameObject highlightGameObject;

        private char m_guessedLetter;
        private bool m_isRevealed = false;

        public bool fastMode;
        private readonly Color revealedColor = Color.black;
        private readonly Color guessedColor = Color.gray;
        #endregion

        #region properties 
        public char revealedLetter { get; private set; }
        public char guessedLetter { get { return m_guessedLetter; } }
        public bool isRevealed { get { return m_isRevealed; } }
        public bool isRevealing { get; private set; }
        #endregion

        #region unity_functions 
        void Awake()
        {
            // Caches the child Text, which GuessLetter, CorrectGuess and DeleteGuess use without a
            // null check, then hides the highlight through the serialized object.
            this.text = gameObject.GetComponentInChildren<Text>();
            SetHighlight(false);
        }
        #endregion

        #region custom_function 
        public void Reveal(int revealedIndex, char letter)
        {
            m_isRevealed = true;
            revealedLetter = letter;
            isRevealing = true;

            // The SpriteRenderer is looked up here rather than in Awake, and the coroutine checks
            // it for null before use.
            spriteRenderer = gameObject.GetComponentInChildren<SpriteRenderer>();

            StartCoroutine(DelayedReveal_CodeControl(revealedIndex, letter));
        }

        IEnumerator DelayedReveal_CodeControl(int revealedIndex, char letter)
        {
            float revealMod = 1f;
            if(fastMode)
            {
                revealMod = 0.5f;
            }
            // Both waits have the same length, (0.25 + 0.4 × revealedIndex) × revealMod. Example:
            // revealedIndex 2 in fast mode gives (0.25 + 0.8) × 0.5 = 0.525 s per wait, so the
            // letter appears about 1.05 s after Reveal.
            yield return new WaitForSeconds((0.25f + (0.4f * revealedIndex)) * revealMod);

            if (spriteRenderer != null)
            {
                spriteRenderer.color = Color.blue;
            }
            if (revealSfx)
            {
                AudioManager.instance.PlaySoundEffect(revealSfx);
            }
            yield return new WaitForSeconds((0.25f + (0.4f * revealedIndex)) * revealMod);

            if (spriteRenderer != null)
            {
                spriteRenderer.color = Color.white;
            }
            if (text != null)
            {
                text.text = letter.ToString();
                text.color = revealedColor;
            }

            isRevealing = false;
        }

        public void GuessLetter(char letter)
        {
            m_guessedLetter = letter;
            text.text = letter.ToString();
            text.color = guessedColor;
        }

        public void CorrectGuess()
        {
            revealedLetter = m_guessedLetter;
            // '\0' marks that no guess is pending, which DeleteGuess relies on; isRevealed is left
            // as it was.
            m_guessedLetter = '\0';
            text.color = revealedColor;
        }

        public void DeleteGuess()
        {
            // With no pending guess the text is left untouched, so a revealed letter shown in the
            // block is not erased.
            if(m_guessedLetter != '\0')
            {
                m_guessedLetter = '\0';
                text.text = string.Empty;
            }
        }

        public void SetHighlight(bool highlight)
        {
            m_highlightGameObject.SetActive(highlight);
        }
        #endregion
    }
}
