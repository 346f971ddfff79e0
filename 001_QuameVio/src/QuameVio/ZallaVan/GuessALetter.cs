/*
 * Runs one letter-guessing turn on an on-screen keyboard against a word board. Load binds the
 * board. Intro then hooks the keyboard, disables letters already revealed and every letter of the
 * opposite kind, and sets how many picks the turn allows. Each accepted click is turned into a
 * letter, shown as a hit or miss effect over the board, disabled on the keyboard and logged; one
 * second later it is reported through LetterGuessedEvent. The click handler stays subscribed until
 * the allowed picks run out.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
    public class GuessALetter : MonoBehaviour
    {
        [SerializeField] private GameObject m_letterEffect2Prefab;
        [SerializeField] private GameObject m_wrongLetterPopEffectPrefab;

        /// <summary>
        /// Raised once per accepted click, one second after it, with the uppercase letter.
        /// </summary>
        public event System.Action<char> LetterGuessedEvent;

        private WordBoard m_wordBoard;
        private GuessALetterKeyboard m_keyboard;
        /// <summary>
        /// Picks left in the current turn. It is decremented before the effects run, and the
        /// effects also use it to choose a board root.
        /// </summary>
        private int letterCount;

        /// <summary>
        /// Vowels and consonants together cover all 26 letters, with Y counted as a consonant, so
        /// disabling one set leaves only the other usable.
        /// </summary>
        private char[] m_vowels = {'A', 'E', 'I', 'O', 'U'};

        private char[] m_consonants = {
            'B', 'C', 'D', 'F', 'G', 'H', 'J', 'K', 'L', 'M', 'N', 'P', 'Q', 'R', 'S', 'T', 'V', 'W', 'X', 'Y', 'Z'
        };

        private const float letterEffectOffset = 4.8f;

        public void Load(WordBoard wordBoard)
        {
            m_wordBoard = wordBoard;
            ResetForNewLevel();
        }

        /// <summary>
        /// Subscribes OnClickLetter on every call; the handler removes itself only when letterCount
        /// reaches zero.
        /// </summary>
        public void Intro(GuessALetterKeyboard keyboard, LetterType letterType, int letters = 1)
        {
            letterCount = letters;
            // Runs before m_keyboard is replaced. It therefore clears overlays on the keyboard
            // from the previous turn and does nothing on the first turn.
            ResetForNewGuess();
            m_keyboard = keyboard;
            keyboard.ButtonClickedEvent += OnClickLetter;

            // Turn off any letters already revealed
            foreach (var revealedLetter in m_wordBoard.revealedLetters)
            {
                keyboard.SetLetterButtonInteractible(revealedLetter, false);
            }

            // Turn off all of the opposing letters
            var otherLetterType = GetOtherLetterType(letterType);
            // GetOtherLetterType returns only Vowel or Consonant, so this set is one of the two
            // arrays and never null.
            var otherLetters = GetLettersOfType(otherLetterType);
            foreach (var otherLetter in otherLetters)
            {
                keyboard.SetLetterButtonInteractible(otherLetter, false);
            }
        }

        private void OnClickLetter(int index)
        {
            // Indices outside 0 to 25 give null, and the click is then ignored without using up a
            // pick.
            var nullableChar = GetLetterByIndex(index);
            if (nullableChar != null)
            {
                var letter = (char) nullableChar;
                letterCount--;
                // At zero the handler detaches, so later key presses no longer reach this turn.
                // With letters = 2, the second accepted click detaches it.
                if (letterCount <= 0)
                {
                    m_keyboard.ButtonClickedEvent -= OnClickLetter;
                }

                if (m_wordBoard.IsGoodLetter(letter.ToString()))
                {
                    m_keyboard.SetKeyboardButtonOverlay(index, true, false);
                    LetterEffect(letter);
                }
                else
                {
                    m_keyboard.SetKeyboardButtonOverlay(index, false, true);
                    BadLetterEffect(letter);
                }

                // Listeners hear of the guess one second later. The button is disabled right away,
                // so it can't be picked again during the wait.
                StartCoroutine(DelayedClickedLetter(letter));

                // Make the clicked button non-interactable
                m_keyboard.SetLetterButtonInteractible(letter, false);

                // The analytics result checks answerPhrase directly, while the overlay and effect
                // above use IsGoodLetter.
                if (m_wordBoard.answerPhrase.Contains(letter.ToString()))
                {
                    Sony.Analytics.Basic_Event("guessed_letter_correct");
                }
                else
                {
                    Sony.Analytics.Basic_Event("guessed_letter_incorrect");
                }
            }
        }

        private System.Collections.IEnumerator DelayedClickedLetter(char letter)
        {
            yield return CoroutineUtil.WaitForRealSeconds(1f);
            
            if (LetterGuessedEvent != null)
            {
                LetterGuessedEvent(letter);
            }
        }

        private void LetterEffect(char letter)
        {
            var letterEffect2Object = PoolManager.GetInstance(m_letterEffect2Prefab);
            letterEffect2Object.transform.SetParent(m_wordBoard.transform);
            var letterEffect2 = letterEffect2Object.GetComponentInChildren<LetterEffect2>();

            // Uses the count after the decrement. With one pick the root is Roots(2); with two
            // picks the first hit goes to Roots(1) and the second to Roots(2). Only y is
            // overwritten, with the fixed letterEffectOffset.
            var rightCoordinate = m_wordBoard.Roots(2 - letterCount).position;
            rightCoordinate.y = letterEffectOffset;
            letterEffect2.transform.position = rightCoordinate;
            letterEffect2.transform.localScale = Vector3.one;
            letterEffect2.letter = letter.ToString();
        }

        private void BadLetterEffect(char letter)
        {
            // Unlike the hit effect, this one is not parented to the board. It uses the same
            // position rule and shows the letter only if the prefab has a Text child.
            var letterEffect2Object = PoolManager.GetInstance(m_wrongLetterPopEffectPrefab);

            var rightCoordinate = m_wordBoard.Roots(2 - letterCount).position;
            rightCoordinate.y = letterEffectOffset;
            letterEffect2Object.transform.position = rightCoordinate;
            letterEffect2Object.transform.localScale = Vector3.one;
            var text = letterEffect2Object.GetComponentInChildren<Text>();
            if (text)
            {
                text.text = letter.ToString();
            }
        }

        /// <summary>
        /// Maps a keyboard index to a letter in alphabetical order, 0 to 'A' through 25 to 'Z'; for
        /// example, index 4 gives 'E'.
        /// </summary>
        private char? GetLetterByIndex(int index)
        {
            switch (index)
            {
                default:
                    return null;
                case 0: return 'A';
                case 1: return 'B';
                case 2: return 'C';
                case 3: return 'D';
                case 4: return 'E';
                case 5: return 'F';
                case 6: return 'G';
                case 7: return 'H';
                case 8: return 'I';
                case 9: return 'J';
                case 10: return 'K';
                case 11: return 'L';
                case 12: return 'M';
                case 13: return 'N';
                case 14: return 'O';
                case 15: return 'P';
                case 16: return 'Q';
                case 17: return 'R';
                case 18: return 'S';
                case 19: return 'T';
                case 20: return 'U';
                case 21: return 'V';
                case 22: return 'W';
                case 23: return 'X';
                case 24: return 'Y';
                case 25: return 'Z';
            }
        }

        private char[] GetLettersOfType(LetterType letterType)
        {
            switch (letterType)
            {
                case LetterType.Vowel:
                    return m_vowels;
                case LetterType.Consonant:
                    return m_consonants;
            }

            return null;
        }

        private LetterType GetOtherLetterType(LetterType letterType)
        {
            switch (letterType)
            {
                case LetterType.Vowel:
                    return LetterType.Consonant;
                default:
                    return LetterType.Vowel;
            }
        }

        /// <summary>
        /// Load calls this to clear hit and miss overlays on the last keyboard used. Before any
        /// Intro there is no keyboard, and nothing happens.
        /// </summary>
        private void ResetForNewLevel()
        {
            if (m_keyboard != null)
            {
                m_keyboard.SetAllKeyboardButtonOverlay(false, false);
            }
        }

        private void ResetForNewGuess()
        {
            if (m_keyboard != null)
            {
                m_keyboard.SetAllKeyboardButtonOverlay(false, false);
            }
        }
    }
}
