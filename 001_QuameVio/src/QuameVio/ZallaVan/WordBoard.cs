/*
 * Lays an answer phrase out on a grid of LetterBlock children and runs the letter-guessing flow
 * over it. Init must run first: it records the distinct letters, wraps the words into lines, maps
 * each phrase character to a slot index, and snapshots the original sorting layers. RevealPuzzle
 * then switches on the used slots one by one. MatchUpLetter records good letters, reveals their
 * slots, and raises GoodLetterRevealEvent or BadLetterEvent. Update prunes the set of animating
 * blocks that isRevealingLetters reports, and the sorting-layer methods lift the board to the
 * foreground and later restore each renderer's saved layer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
    public class WordBoard : MonoBehaviour 
    {
        #region fields 
        [SerializeField]
        private Text hintText;

        [SerializeField]
        private AnimatorPopup m_animatorPopup;

        [SerializeField] private AudioClip initialRevealSfx;
        [SerializeField] private AudioClip goodLetterSfx;

        [SerializeField] private Animator m_wordBoardAnimator;

        private char[] m_constructedPhrase; // Letters from Answer
        /// <summary>
        /// Indexed by character position in answerPhrase, spaces included; each entry is an index
        /// into wordBoardLetterSlots.
        /// </summary>
        private int[] constructedPhraseBoardPos; // Board Pos of Letters from Answer
        private LetterBlock[] wordBoardLetterSlots; // Board grid

        // Board spacemaking logic variables
        private WordOnBoard[] m_revealPhraseWords;
        /// <summary>
        /// Distinct characters of the answer except the space, compared case-sensitively. Its count
        /// becomes letterCount, and its list copy feeds the random vowel and consonant pickers.
        /// </summary>
        private HashSet<char> uniqueLetterSet;
        private List<char> uniqueLetterList;
        private HashSet<LetterBlock> revealingLetters; // Currently revealing animating letters
        /// <summary>
        /// Good letters in the order they were first matched, each stored once; IsBoardCleared
        /// compares its length with letterCount.
        /// </summary>
        private List<char> m_revealedLetters;
        private const string foregroundSortingLayer = "Foreground";
        private const string solveThePuzzleAnimName = "Solving";

        [SerializeField]
        private Canvas letterCanvas;

        private bool lastPopupState = false;
        /// <summary>
        /// Every letter that GetFreeLetter has handed out. Nothing here clears it, so each letter
        /// is offered at most once.
        /// </summary>
        private string recentLetters = string.Empty;

        private int letterCount;

        [SerializeField]
        private Transform[] m_roots = new Transform[3]; // root for a, b, c, d phrases

        /// <summary>
        /// Original sorting layer names keyed by component instance ID.
        /// InitSortingLayerDictionaries fills them, and SetSortingLayerAbove(false) reads them to
        /// restore layers.
        /// </summary>
        Dictionary<int, string> m_defaultSortingLayers;
        Dictionary<int, string> m_defaultSpriteRendererSortingLayers;
        #endregion

        #region events 
        /// <summary>
        /// MatchUpLetter raises GoodLetterRevealEvent for letters found in the phrase and
        /// BadLetterEvent for all others.
        /// </summary>
        public event Action<char> GoodLetterRevealEvent;
        public event Action<char> BadLetterEvent;
        #endregion

        #region properties 
        public Transform root { get { return m_roots[1]; } }
        public string answerPhrase { get; private set; }
        public char[] constructedPhrase { get { return m_constructedPhrase; } }
        public WordOnBoard[] revealPhraseWords { get { return m_revealPhraseWords; } }
        public bool isDoingInitialiReveal { get; private set; }
        /// <summary>
        /// True while any block that RevealLetter started is still animating; Update removes each
        /// block once its isRevealing turns false.
        /// </summary>
        public bool isRevealingLetters { get { return !(revealingLetters.Count == 0); } }
        /// <summary>
        /// Returns a new array copy on every read.
        /// </summary>
        public char[] revealedLetters { get { return m_revealedLetters.ToArray(); } }
        public AnimatorPopup popup { get { return m_animatorPopup; } } 
        #endregion

        #region core_functions 
        public void Init(string answerPhrase, string clue)
        {
            // These two collections are set before the empty-phrase check, so Update and
            // isRevealingLetters still work when Init returns early; every other field keeps its
            // previous value in that case.
            isDoingInitialiReveal = false;
            revealingLetters = new HashSet<LetterBlock>();
            m_revealedLetters = new List<char>();

            if (string.IsNullOrEmpty(answerPhrase))
            {
                return;
            }

            hintText.text = clue;

            this.answerPhrase = answerPhrase;

            // Unique Letters
            uniqueLetterSet = new HashSet<char>(answerPhrase.ToCharArray());
            uniqueLetterSet.Remove(' ');
            uniqueLetterList = new List<char>(uniqueLetterSet);
            // Example: "GOOD DAY" has the distinct letters G, O, D, A and Y, so letterCount is 5.
            letterCount = uniqueLetterSet.Count;

            // The length includes spaces, so both arrays below are indexed by character position
            // in the phrase.
            int numLetters = answerPhrase.Length;

            // Reveal Characters
            m_constructedPhrase = new char[numLetters];
            constructedPhraseBoardPos = new int[numLetters];

            // Initialize letter slots
            wordBoardLetterSlots = GetComponentsInChildren<LetterBlock>();
            // All slots start hidden; InitialReveal later activates only the slots the phrase
            // uses.
            for (int i = 0; i < wordBoardLetterSlots.Length; i++)
            {
                wordBoardLetterSlots[i].gameObject.SetActive(false);
            }


            // Empty entries are dropped, so runs of spaces produce no empty words.
            string[] words = answerPhrase.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            m_revealPhraseWords = new WordOnBoard[words.Length];
            for (int i = 0; i < words.Length; i++)
            {
                m_revealPhraseWords[i] = new WordOnBoard(words[i]);
            }


            // Now the Word Wrapping Algorith
            int maxCharacterInALine = 13;
            int longestLineIndex = 0;
            List<string> lines = new List<string>();

            // Each pass lowers the width by one, raises it back to the longest word's length if
            // that word is longer, and then fills lines greedily. The first pass therefore works
            // with a width of 12, or the longest word's length if that is above 12. The loop
            // repeats only while Condition holds and the width is 3 or less.
            do
            {
                // Line length adjustments
                maxCharacterInALine--;
                foreach (string w in words)
                {
                    if (w.Length > maxCharacterInALine)
                    {
                        maxCharacterInALine = w.Length;
                    }
                }

                // Our boarding algorithm
                lines = new List<string>();
                int wIndex = 0;
                string line = string.Empty;
                while (wIndex < words.Length)
                {
                    // jump counts the separating space needed once the line already holds a word.
                    // Example at width 12: THE QUICK BROWN FOX gives "THE QUICK" (9 characters),
                    // because adding " BROWN" would reach 15, and then "BROWN FOX".
                    int jump = 0;
                    if (line.Length > 0)
                    {
                        jump = 1;
                    }
                    if (line.Length + jump + words[wIndex].Length <= maxCharacterInALine)
                    {
                        line += ((line.Length == 0) ? words[wIndex] : (" " + words[wIndex]));
                    }
                    else
                    {
                        lines.Add(string.Copy(line));
                        line = words[wIndex];
                    }

                    wIndex++;
                    // The last line is added here because the loop ends without another overflow
                    // to flush it.
                    if (wIndex == words.Length)
                    {
                        lines.Add(line);
                    }
                }

                // At this point all lines are definied
                longestLineIndex = 0;
                for (int i = 0; i < lines.Count; i++)
                {
                    // The strict comparison keeps the first of several equally long lines.
                    if (lines[i].Length > lines[longestLineIndex].Length)
                    {
                        longestLineIndex = i;
                    }
                }
            } while (Condition(lines.Count, longestLineIndex) && maxCharacterInALine <= 3);
            string longestLine = lines[longestLineIndex];

            // If it has 1 or 2 lines, it starts or in line 2nd (index 1) or yes 1st line(index 0)
            int defaultBoardLineDiff = 0;
            // One or two lines start at board row 1; three or more lines start at row 0.
            if (lines.Count == 1 || lines.Count == 2)
            {
                defaultBoardLineDiff = 1;
            }

            // Only written to the log below: 1 for a single line, 2 otherwise.
            int longestLineOnBoardIndex = 2;
            if (lines.Count == 1)
            {
                longestLineOnBoardIndex = 1;
            }
            else if (lines.Count == 2)
            {
                longestLineOnBoardIndex = 2;
            }
            else if (lines.Count == 3)
            {
                longestLineOnBoardIndex = 2;
            }
            else
            {
                longestLineOnBoardIndex = 2;
            }

            // That is our board mecanich sugestion
            int startingColumn = Mathf.CeilToInt((14 - longestLine.Length) / 2f);
            // Centers the longest line in 14 columns and shifts odd lengths under 13 one column
            // left. Example: length 9 gives ceil(5 / 2) = 3 and then 2; length 10 gives 2; length
            // 13 gives 1; length 14 gives 0.
            if (longestLine.Length % 2 == 1 && longestLine.Length < 13)
            {
                startingColumn--;
            }


            // Here, it starts by which value you pass into the startingColumn
            int pos0 = startingColumn - 1;
            // These are the slot indices where each row's text starts. Relative to startingColumn
            // the offsets are -1, +12, +26 and +39, so a startingColumn of 2 makes the rows start
            // at slots 1, 14, 28 and 41.
            int pos1 = startingColumn + 14 - 2;
            int pos2 = startingColumn + 28 - 2;
            int pos3 = startingColumn + 42 - 3;
            DebugLogger.Log("maxCharacterInALine: " + maxCharacterInALine);
            DebugLogger.Log("longestLineLength: " + longestLine.Length);
            DebugLogger.Log("longestLineOnBoardIndex: " + longestLineOnBoardIndex);
            DebugLogger.Log("startingColumn: " + startingColumn);

            // position walks answerPhrase in step with the lines. Each line character takes the
            // next slot on its row. If characters remain, the following entry, which is the space
            // between two lines, takes the slot just after that row's text. Indices stay aligned
            // only when the phrase separates words with single spaces and has no leading or
            // trailing spaces, matching how the lines were joined. Only rows 0 to 3 receive
            // positions.
            int position = 0;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i];
                int lineIndex = defaultBoardLineDiff + i;
                if (lineIndex == 0)
                {
                    int j = 0;
                    for (; j < line.Length; j++)
                    {
                        constructedPhraseBoardPos[position] = (pos0 + j);
                        position++;
                    }
                    if (position < constructedPhraseBoardPos.Length)
                    {
                        constructedPhraseBoardPos[position] = (pos0 + j);
                        position++;
                    }
                }

                if (lineIndex == 1)
                {
                    int j = 0;
                    for (; j < line.Length; j++)
                    {
                        constructedPhraseBoardPos[position] = (pos1 + j);
                        position++;
                    }
                    if (position < constructedPhraseBoardPos.Length)
                    {
                        constructedPhraseBoardPos[position] = (pos1 + j);
                        position++;
                    }
                }

                
                if (lineIndex == 2)
                {
                    int j = 0;
                    for (; j < line.Length; j++)
                    {
                        constructedPhraseBoardPos[position] = (pos2 + j);
                        position++;
                    }
                    if (position < constructedPhraseBoardPos.Length)
                    {
                        constructedPhraseBoardPos[position] = (pos2 + j);
                        position++;
                    }
                }


                if (lineIndex == 3)
                {
                    int j = 0;
                    for (; j < line.Length; j++)
                    {
                        constructedPhraseBoardPos[position] = (pos3 + j);
                        position++;
                    }
                    if (position < constructedPhraseBoardPos.Length)
                    {
                        constructedPhraseBoardPos[position] = (pos3 + j);
                        position++;
                    }
                }
                
            }

            // Taken after layout, so the snapshot holds the layers from before any
            // SetSortingLayerAbove call; the dictionaries are rebuilt on every Init.
            InitSortingLayerDictionaries();

        } 

        #endregion

        void InitSortingLayerDictionaries()
        {
            m_defaultSpriteRendererSortingLayers = new Dictionary<int, string>();
            m_defaultSortingLayers = new Dictionary<int, string>();

            // includeInactive picks up the slots Init just hid, so every renderer gets an entry;
            // an empty layer name is stored as a single space.
            SpriteRenderer[] spriteRendererArray = GetComponentsInChildren<SpriteRenderer>(includeInactive:true);
            foreach (SpriteRenderer s in spriteRendererArray)
            {
                int goId = s.GetInstanceID();
                string layerName = s.sortingLayerName;
                if(layerName == string.Empty)
                {
                    layerName = " ";
                }
                m_defaultSpriteRendererSortingLayers.Add(goId, layerName);
            }

            // Takes the same snapshot for every SortingLayer component, keyed by that component's
            // own instance ID.
            SortingLayer[] sortingLayerArray = GetComponentsInChildren<SortingLayer>(includeInactive: true);
            foreach (SortingLayer s in sortingLayerArray)
            {
                int goId = s.GetInstanceID();
                string layerName = s.sortingLayerName;
                if (layerName == string.Empty)
                {
                    layerName = " ";
                }
                m_defaultSortingLayers.Add(goId, layerName);
            }
        }

        bool Condition(int lineCount, int longestLineIndex)
        {
            // Returns false, which ends the wrap loop, when there are one or two lines or the
            // longest line sits at index 1 or 2; otherwise returns true.
            if (lineCount == 1 || lineCount == 2)
            {
                return false;
            }
            if (longestLineIndex == 1 || longestLineIndex == 2)
            {
                return false;
            }
            return true;
        }

        public void RevealPuzzle()
        {
            // Stays true until InitialReveal has activated the last slot.
            isDoingInitialiReveal = true;

            StartCoroutine(InitialReveal());
        }

        public Transform Roots(int index)
        {
            // Indexes the serialized array directly; root returns index 1.
            return m_roots[index];
        }

        IEnumerator InitialReveal()
        {

            if (initialRevealSfx)
            {
                AudioManager.instance.PlaySoundEffect(initialRevealSfx);
            }

            int letterIndex = 0;
            for(int i = 0; i < answerPhrase.Length; i++)
            {
                
                // The 0.1 s wait runs for every character, spaces included, so "GOOD DAY" takes
                // 0.8 s to show its seven slots.
                yield return new WaitForSeconds(0.1f);
                if(answerPhrase[i] != ' ')
                {
                    letterIndex = constructedPhraseBoardPos[i];
                    GameObject go = wordBoardLetterSlots[letterIndex].gameObject;
                    go.SetActive(true);
                }
            }

            isDoingInitialiReveal = false;
        }

        public bool IsGoodLetter(string letter)
        {
            // A case-sensitive substring test: a multi-character string passes only if it occurs
            // in that order, and an empty string always passes.
            if (answerPhrase.Contains(letter))
            {
                return true;
            }
            return false;
        }

        public void RevealLetter(char letter)
        {
            int revealedIndex = 0; // Of the letter to be revealed
            int letterIndex = 0; // Board Position
            List<LetterBlock> revealLetterBlocks = new List<LetterBlock>();

            for (int i = 0; i < answerPhrase.Length; i++)
            {
                if (answerPhrase[i] == ' ')
                {
                    // Empty space
                    m_constructedPhrase[i] = ' ';
                }
                else
                {
                    if (answerPhrase[i] == letter)
                    {
                        // revealedIndex ends as the total number of matches, and every matched
                        // block receives that same value. All copies of the letter therefore
                        // reveal together, with a delay that grows with the count.
                        revealedIndex++;
                        letterIndex = constructedPhraseBoardPos[i];  

                        revealingLetters.Add(wordBoardLetterSlots[letterIndex]);
                        revealLetterBlocks.Add(wordBoardLetterSlots[letterIndex]);

                        // We add it as revealed, but we don't flip the letter block yet so the letter color don't change abruptly
                        m_constructedPhrase[i] = letter;
                    }

                    letterIndex++;
                }
            }

            // Evaluated before any Reveal call, so the blocks about to be revealed still count as
            // empty. Fast mode is on whenever at least one used slot, these included, is not yet
            // revealed.
            bool isFastMode = (GetEmptyLetterBlocks().Length > 0);

            for (int i = 0; i < answerPhrase.Length; i++)
            {
                
                // The loop runs over the phrase length, but only indices below the match count
                // reach Reveal; each higher index logs a warning and is skipped.
                if (i < 0 || i >= revealLetterBlocks.Count)
                {
                    LogIt.Warn(this, "Index " + i + " is out of range for revealing.");
                    continue;
                }

                revealLetterBlocks[i].fastMode = isFastMode;

                // Example: two matches in fast mode give each block two waits of (0.25 + 0.8) ×
                // 0.5 = 0.525 s.
                revealLetterBlocks[i].Reveal(revealedIndex, letter);
            }

            // The good-letter sound runs on its own 2.3 s timer, apart from the block animations.
            StartCoroutine(DelayedSfx(goodLetterSfx, 2.3f));
        }

        public LetterBlock[] GetLetterBlocks(char letter)
        {
            List<LetterBlock> letterBlocks = new List<LetterBlock>();
            int letterIndex = 0; // Board Position

            // Uses the same mapping as RevealLetter but starts no reveal, and it also writes
            // spaces into m_constructedPhrase. Blocks come back in phrase order.
            for (int i = 0; i < answerPhrase.Length; i++)
            {
                if (answerPhrase[i] == ' ')
                {
                    // Empty space
                    m_constructedPhrase[i] = ' ';
                }
                else
                {
                    if (answerPhrase[i] == letter)
                    {
                        letterIndex = constructedPhraseBoardPos[i];
                        letterBlocks.Add(wordBoardLetterSlots[letterIndex]);
                    }
                    letterIndex++;
                }
            }
            return letterBlocks.ToArray();
        }

        public LetterBlock[] GetEmptyLetterBlocks()
        {
            List<LetterBlock> emptyLetterBlocks = new List<LetterBlock>();

            for (int i = 0; i < answerPhrase.Length; i++)
            {
                if(answerPhrase[i] != ' ')
                {
                    int letterIndex = constructedPhraseBoardPos[i]; // Board Position
                    LetterBlock letterBlock = wordBoardLetterSlots[letterIndex];
                    // isRevealed turns true as soon as Reveal is called, so blocks that are still
                    // animating do not count as empty.
                    if (!letterBlock.isRevealed)
                    {
                        emptyLetterBlocks.Add(letterBlock);
                    }
                }
            }

            return emptyLetterBlocks.ToArray();
        }

        public LetterBlock[] GetLetterBlocks()
        {
            List<LetterBlock> letterBlocks = new List<LetterBlock>();

            // Each non-space character maps to its own slot, so the result holds every used block
            // once, in phrase order.
            for (int i = 0; i < answerPhrase.Length; i++)
            {
                if (answerPhrase[i] != ' ')
                {
                    int letterIndex = constructedPhraseBoardPos[i];
                    LetterBlock letterBlock = wordBoardLetterSlots[letterIndex];
                    letterBlocks.Add(letterBlock);
                }
            }

            return letterBlocks.ToArray();
        }

        IEnumerator DelayedSfx(AudioClip audioClip, float delay)
        {
            yield return new WaitForSeconds(delay);
            if (audioClip)
            {
                AudioManager.instance.PlaySoundEffect(audioClip);
            }
        }

        void Update()
        {
            if(revealingLetters == null)
            {
                return;
            }

            // Evaluate letters currently revealing (waiting for animation to end)
            List<LetterBlock> currentlyRevealingLetters = new List<LetterBlock>(revealingLetters);
            for (int i = 0; i < currentlyRevealingLetters.Count; i++)
            {
                if (!currentlyRevealingLetters[i].isRevealing)
                {
                    // Done revealing.
                    revealingLetters.Remove(currentlyRevealingLetters[i]);
                }
            }
            
        }

        public int GetFreeLetter(int currentLetter)
        {
            if (currentLetter != 63)
            {
                // Only a wildcard letter ('?') gets replaced with a free letter
                return currentLetter;
            }


            // Builds a weighted pool of letters that are not revealed, not yet offered and not
            // spaces. Each one appears once, and anything other than an uppercase A, E, I, O or U
            // is added three more times. Example: "CAT" with nothing revealed gives "CCCCATTTT",
            // so A has a 1 in 9 chance.
            string letters = string.Empty;
            for (int i = 0; i < answerPhrase.Length; i++)
            {
                if (m_revealedLetters.Contains(answerPhrase[i]) 
                    || letters.IndexOf(answerPhrase[i]) >= 0 
                    || recentLetters.IndexOf(answerPhrase[i]) >= 0 
                    || answerPhrase[i] == ' '
                    )
                {
                    continue;
                }

                letters += answerPhrase[i];
                if("AEIOU".IndexOf(answerPhrase[i]) < 0)
                {
                    letters += answerPhrase[i];
                    letters += answerPhrase[i];
                    letters += answerPhrase[i];
                }
            }

            // With nothing left to offer, the code of '-' is returned.
            if (letters.Length == 0)
            {
                return (int)char.ToUpper('-');
            }

            int selected = UnityEngine.Random.Range(0, letters.Length);
            if (recentLetters.IndexOf(letters[selected]) >= 0)
            {
                return GetFreeLetter(currentLetter);
            }

            // Recording the pick removes that letter from every later pool.
            recentLetters += letters[selected];

            // Returns the character code, for example 84 for 'T'.
            return (int)letters[selected];
        }

        /// <summary>
        /// A good letter is recorded before its reveal starts, so IsBoardCleared can become true
        /// while animations are still running. Repeat calls with the same letter are recorded only
        /// once, so each distinct letter counts once toward letterCount.
        /// </summary>
        public void MatchUpLetter(char letter)
        {
            if (answerPhrase.Contains(letter.ToString()))
            {
                if (!m_revealedLetters.Contains(letter))
                {
                    m_revealedLetters.Add(letter);
                }
                RevealLetter(letter);
                // Events are raised only after RevealLetter has started the reveal, and the null
                // check covers the case of no subscribers.
                if (GoodLetterRevealEvent != null)
                {
                    GoodLetterRevealEvent(letter);
                }
            }
            else
            {
                if (BadLetterEvent != null)
                {
                    BadLetterEvent(letter);
                }
            }
        }

        public bool IsBoardCleared()
        {
            // Compares the number of recorded good letters with letterCount; reading
            // revealedLetters builds a copy for this.
            return (letterCount == revealedLetters.Length);
        }

        public char? GetAnAvailableConsonant()
        {
            List<char> availableConsonants = new List<char>();
            for(int i = 0; i < uniqueLetterList.Count; i++)
            {
                // Anything IsVowel rejects counts as a consonant, including digits or punctuation
                // in the phrase. The pick is uniform among unrevealed ones, or null when none
                // remain.
                if (!IsVowel(uniqueLetterList[i]) && !m_revealedLetters.Contains(uniqueLetterList[i]))
                {
                    availableConsonants.Add(uniqueLetterList[i]);
                }
            }

            if (availableConsonants.Count > 0)
            {
                return availableConsonants[UnityEngine.Random.Range(0, availableConsonants.Count)];
            }
            return null;
            
        }

        public char? GetAnAvailableVowel()
        {

            List<char> availableVowels = new List<char>();
            for (int i = 0; i < uniqueLetterList.Count; i++)
            {
                // Same filter, keeping vowels only; returns null once every vowel in the phrase
                // has been matched.
                if (IsVowel(uniqueLetterList[i]) && !m_revealedLetters.Contains(uniqueLetterList[i]))
                {
                    availableVowels.Add(uniqueLetterList[i]);
                }
            }

            if (availableVowels.Count > 0)
            {
                return availableVowels[UnityEngine.Random.Range(0, availableVowels.Count)];
            }
            return null;
        }

        bool IsVowel(char letter)
        {
            // Accepts both cases, unlike the uppercase-only vowel test in GetFreeLetter.
            return "aeiouAEIOU".IndexOf(letter) >= 0;
        }

        public void SetKeyboardOn(bool keyboardOn)
        {
            m_wordBoardAnimator.SetBool(solveThePuzzleAnimName, keyboardOn);
            // Only raising happens here; turning the keyboard off leaves the layers raised until
            // DropSortingLayer runs.
            if (keyboardOn)
            {
                SetSortingLayerAbove(keyboardOn);
            }
        }

        // This function is part of an animation event
        public void DropSortingLayer()
        {
            SetSortingLayerAbove(false);
        }

        // Used to put board above the bubbles
        public void SetSortingLayerAbove(bool keyboardOn)
        {
            // The off state always gives the canvas the fixed "BubbleQueueBack" layer rather than
            // a saved value.
            letterCanvas.sortingLayerName = keyboardOn ? foregroundSortingLayer : "BubbleQueueBack";

            SpriteRenderer[] spriteRendererArray = GetComponentsInChildren<SpriteRenderer>(includeInactive: true);
            foreach (SpriteRenderer s in spriteRendererArray)
            {
                if (keyboardOn)
                {
                    s.sortingLayerName = foregroundSortingLayer;
                }
                else
                {
                    // Restoring uses the snapshot from Init; renderers without an entry keep their
                    // current layer.
                    int goId = s.GetInstanceID();
                    if (m_defaultSpriteRendererSortingLayers.ContainsKey(goId))
                    {
                        string layerName = m_defaultSpriteRendererSortingLayers[goId];
                        s.sortingLayerName = layerName;
                    }
                }
            }

            SortingLayer[] sortingLayerArray = GetComponentsInChildren<SortingLayer>(includeInactive: true);
            foreach (SortingLayer s in sortingLayerArray)
            {
                if (keyboardOn)
                {
                    s.sortingLayerName = foregroundSortingLayer;
                }
                else
                {
                    int goId = s.GetInstanceID();
                    if (m_defaultSortingLayers.ContainsKey(goId))
                    {
                        string layerName = m_defaultSortingLayers[goId];
                        s.sortingLayerName = layerName;
                    }
                }
                // Started for every SortingLayer component, on both the raise and the restore
                // paths.
                StartCoroutine(SortingLayerExecuteOnUpdateOneFrame(s));
            }
        }

        IEnumerator SortingLayerExecuteOnUpdateOneFrame(SortingLayer sortingLayer)
        {
            // executeOnUpdate stays true only until the end of the current frame.
            sortingLayer.executeOnUpdate = true;
            yield return new WaitForEndOfFrame();
            sortingLayer.executeOnUpdate = false;
        }
    }
}
