/*
 * Runs the solve-the-puzzle step, where the player types letters into the word board's empty
 * blocks and then submits the whole phrase. Load stores the board and Intro binds the keyboard
 * events. From then on, letter and backspace presses move a single cursor, m_currentGuessIndex,
 * across the cached empty blocks, and the Solve button is enabled only while that cursor is past
 * the last block. Solving or cancelling starts a coroutine that waits for the keyboard to finish
 * transitioning out, then clears or confirms the guesses, resets the cursor and unbinds the
 * keyboard. It ends by raising CompleteEvent or CancelEvent.
 */
using System;
using System.Text;
using System.Collections;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan {
    public class SolveThePuzzle : MonoBehaviour {
        // Public events and delegates ==============================================

        public event Action StartOutroEvent;
        public event Action<bool> CompleteEvent;
        public event Action CancelEvent;

        // Private Members ==============================================

        private SolveThePuzzleKeyboard m_keyboard;
        private WordBoard m_wordBoard;

        /// <summary>
        /// Snapshot of the board's unrevealed blocks taken in Intro, in the order guesses are typed
        /// into them.
        /// </summary>
        private LetterBlock[] m_emptyLetterBlocks;
        /// <summary>
        /// Runs from 0 to m_emptyLetterBlocks.Length; reaching Length means every empty block holds
        /// a guess.
        /// </summary>
        private int m_currentGuessIndex;
        private Action m_solveThePuzzleCompleteCallback;

        [SerializeField]
        private AnimatorOneShotAnimation m_correctBannerPrefab;
        private AnimatorOneShotAnimation m_correctBanner;
        [SerializeField]
        private AnimatorOneShotAnimation m_incorrectBannerPrefab;
        private AnimatorOneShotAnimation m_incorrectBanner;
        [SerializeField]
        private AudioClip m_drumRollAudio;

        // Public Methods ==================================================

        public void Load(WordBoard wordBoard) {
            m_wordBoard = wordBoard;
        }

        /// <summary>
        /// Load must be called first, because m_wordBoard supplies the empty blocks and revealed
        /// letters used here.
        /// </summary>
        public void Intro(SolveThePuzzleKeyboard keyboard) {
            m_keyboard = keyboard;

            m_keyboard.ButtonClickedEvent += OnButtonClickEvent;
            m_keyboard.BackspaceButtonClickEvent += OnBackspaceButtonClickEvent;
            m_keyboard.SolveButtonClickEvent += OnSolveButtonClickEvent;
            m_keyboard.CancelButtonClickEvent += Cancel;

            m_emptyLetterBlocks = m_wordBoard.GetEmptyLetterBlocks();

            SetHover(0, true);
            m_emptyLetterBlocks[0].highlightGameObject.SetActive(true);

            // Resetting re-enables every key, so the loop below must come after it to disable the
            // letters already revealed on the board.
            ResetWordBoard();

            foreach (char letter in m_wordBoard.revealedLetters) {
                m_keyboard.SetLetterButtonInteractible(letter, false);
            }

            UpdateSolveInteractable();
        }

        // Button Events ==================================================

        private void OnButtonClickEvent(int index) {
            OnClickLetter(index);
        }

        /// <summary>
        /// Once every block is filled, extra letter presses are ignored until backspace frees a
        /// block.
        /// </summary>
        private void OnClickLetter(int index) {
            char? letter = GetLetterByIndex(index);
            if (letter.HasValue == false) {
                return;
            }

            if (AllLettersGuessed()) {
                return;
            }
            
            GuessCurrentLetter(letter.Value);
        }

        /// <summary>
        /// Maps key index to letter in alphabet order, e.g. 4 gives 'E'; anything outside 0 to 25
        /// gives null, so the keyboard's button order must follow A to Z.
        /// </summary>
        private char? GetLetterByIndex(int index) {
            switch (index) {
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
            return null;
        }

        /// <summary>
        /// Writes the letter into the block under the cursor and moves the hover and highlight one
        /// block on. With 3 empty blocks, the third guess leaves the cursor at 3, where SetHover
        /// and the length checks do nothing and the Solve button becomes interactable.
        /// </summary>
        private void GuessCurrentLetter(char guessChar) {
            if (AllLettersGuessed() == false) {
                m_emptyLetterBlocks[m_currentGuessIndex].GuessLetter(guessChar);
                SetHover(m_currentGuessIndex, false);
                if (m_currentGuessIndex < m_emptyLetterBlocks.Length) {
                    m_emptyLetterBlocks[m_currentGuessIndex].highlightGameObject.SetActive(false);
                }
                m_currentGuessIndex++;
                SetHover(m_currentGuessIndex, true);
                if (m_currentGuessIndex < m_emptyLetterBlocks.Length) {
                    m_emptyLetterBlocks[m_currentGuessIndex].highlightGameObject.SetActive(true);    
                }
            }
            UpdateSolveInteractable();
        }

        /// <summary>
        /// Silently ignores indexes outside the empty-block array, which lets the cursor sit one
        /// past the end.
        /// </summary>
        private void SetHover(int index, bool hover) {
            if (index < 0 || index >= m_emptyLetterBlocks.Length) {
                return;
            }

            m_emptyLetterBlocks[index].SetHighlight(hover);
        }

        private void OnBackspaceButtonClickEvent() {
            DeleteCurrentLetter();
        }

        /// <summary>
        /// Steps the cursor back one block and clears that block's guess. From index 3 it moves to
        /// 2 and deletes block 2's letter; at 0 nothing changes except refreshing the Solve button.
        /// </summary>
        private void DeleteCurrentLetter() {
            if (m_currentGuessIndex > 0) {
                SetHover(m_currentGuessIndex, false);
                if (m_currentGuessIndex < m_emptyLetterBlocks.Length) {
                    m_emptyLetterBlocks[m_currentGuessIndex].highlightGameObject.SetActive(false);
                }
                m_currentGuessIndex--;
                SetHover(m_currentGuessIndex, true);
                if (m_currentGuessIndex < m_emptyLetterBlocks.Length) {
                    m_emptyLetterBlocks[m_currentGuessIndex].highlightGameObject.SetActive(true);        
                }

                m_emptyLetterBlocks[m_currentGuessIndex].DeleteGuess();
            }
            UpdateSolveInteractable();
        }

        /// <summary>
        /// Rebuilds the full phrase from every board block, using the revealed letter where shown
        /// and the typed guess elsewhere. It is compared with answerPhrase after spaces are
        /// removed, so "AB CD" matches a typed "ABCD"; the == comparison is case-sensitive.
        /// </summary>
        private void OnSolveButtonClickEvent() {
            if (AllLettersGuessed()) {
                LetterBlock[] blocks = m_wordBoard.GetLetterBlocks();
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < blocks.Length; i++) {
                    if (blocks[i].isRevealed) {
                        stringBuilder.Append(blocks[i].revealedLetter);
                    } else {
                        stringBuilder.Append(blocks[i].guessedLetter);
                    }
                }

                bool correctGuess = false;
                string correctString = m_wordBoard.answerPhrase.Replace(" ", string.Empty);
                if (correctString == stringBuilder.ToString()) {
                    correctGuess = true;
                }

                Outro(correctGuess);
            }
        }

        // Helper Methods ==================================================

        private bool AllLettersGuessed() {
            if (m_currentGuessIndex >= m_emptyLetterBlocks.Length) {
                return true;
            }
            return false;
        }

        private void UpdateSolveInteractable() {
            if (AllLettersGuessed()) {
                m_keyboard.SetSolveButtonInteractable(true);
            } else {
                m_keyboard.SetSolveButtonInteractable(false);
            }
        }

        private void Cancel() {
            StartCoroutine(CancelSequence());
        }

        /// <summary>
        /// The single yield lets listeners of StartOutroEvent start the keyboard's exit before
        /// isTransitioningOut is polled.
        /// </summary>
        private IEnumerator CancelSequence() {
            if (StartOutroEvent != null) {
                StartOutroEvent.Invoke();
            }

            yield return null;

            while (m_keyboard.isTransitioningOut) {
                yield return null;
            }

            // Passing false deletes every guess, so the board is left as it was before Intro.
            SetLettersBlocks(false);
            ResetWordBoard();

            // Remove Events
            m_keyboard.ButtonClickedEvent -= OnButtonClickEvent;
            m_keyboard.BackspaceButtonClickEvent -= OnBackspaceButtonClickEvent;
            m_keyboard.SolveButtonClickEvent -= OnSolveButtonClickEvent;
            m_keyboard.CancelButtonClickEvent -= Cancel;

            // Adds one to the tracked Ingame_Solve booster quantity before listeners learn of the
            // cancel.
            SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Ingame_Solve, 1);
            if (CancelEvent != null) {
                CancelEvent.Invoke();
            }
        }

        private void Outro(bool correctGuess) {
            StartCoroutine(OutroSequence(correctGuess));
        }

        /// <summary>
        /// Same waiting order as CancelSequence, but a correct or incorrect banner is spawned and
        /// played to its end before the board is updated. CompleteEvent is raised last and carries
        /// the result.
        /// </summary>
        private IEnumerator OutroSequence(bool correctGuess) {
            if (StartOutroEvent != null) {
                StartOutroEvent.Invoke();
            }

            if (m_drumRollAudio) {
                AudioManager.instance.PlaySoundEffect(m_drumRollAudio);
            }

            yield return null;

            while (m_keyboard.isTransitioningOut) {
                yield return null;
            }

            if (correctGuess) {
                m_correctBanner = Instantiate<AnimatorOneShotAnimation>(m_correctBannerPrefab);
                m_correctBanner.Play();
                while (m_correctBanner.isPlaying) {
                    yield return null;
                }
            } else {
                m_incorrectBanner = Instantiate<AnimatorOneShotAnimation>(m_incorrectBannerPrefab);
                m_incorrectBanner.Play();
                while (m_incorrectBanner.isPlaying) {
                    yield return null;
                }
            }

            SetLettersBlocks(correctGuess);
            ResetWordBoard();

            // Remove Events
            m_keyboard.ButtonClickedEvent -= OnButtonClickEvent;
            m_keyboard.BackspaceButtonClickEvent -= OnBackspaceButtonClickEvent;
            m_keyboard.SolveButtonClickEvent -= OnSolveButtonClickEvent;
            m_keyboard.CancelButtonClickEvent -= Cancel;

            if (CompleteEvent != null) {
                CompleteEvent.Invoke(correctGuess);
            }
        }

        /// <summary>
        /// Fetches the empty blocks from the board again rather than using the cached array. A
        /// correct guess marks each block correct, and a wrong one deletes each guess.
        /// </summary>
        private void SetLettersBlocks(bool correctGuess) {
            LetterBlock[] blocks = m_wordBoard.GetEmptyLetterBlocks();
            for (int i = 0; i < blocks.Length; i++) {
                if (correctGuess) {
                    blocks[i].CorrectGuess();
                } else {
                    blocks[i].DeleteGuess();
                }
            }
        }

        /// <summary>
        /// Turns off the highlight at the current cursor if it is in range, then puts the cursor
        /// back at 0 and makes every key interactable.
        /// </summary>
        private void ResetWordBoard() {
            if (m_currentGuessIndex < m_emptyLetterBlocks.Length) {
                m_emptyLetterBlocks[m_currentGuessIndex].highlightGameObject.SetActive(false);
            }
            m_currentGuessIndex = 0;
            m_keyboard.SetAllLetterButtonsInteractable(true);
        }
    }
}
