/*
 * Runs a bonus bubble-shooter round in which popping or dropping letter bubbles fills in a word
 * puzzle. Load first assigns shuffled letters to the level's random-letter bubbles, then hands the
 * data to the base loader, whose board callbacks count every correct letter bubble into
 * totalCorrectLetters. Pops, drops and booster reveals raise correctLettersCollected, and the
 * segment is clear when the two counts meet. Each turn resets per-turn flags in StartTurn; EndTurn
 * reads them to set the combo and any bad-letter penalty. Coroutines stage the intro scroll, the
 * win sweep and the lose sequence, and public booster methods let other components solve the
 * puzzle, guess letters or swap board bubbles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using Utils;
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class ZallaVanBonusModeBubbleShooter : PlaymakerBubbleShooter, IZallaVanBubbleShooter
    {
        /// <summary>
        /// Intro scroll speeds in world units per second, multiplied by Time.deltaTime each frame.
        /// Each click during the intro moves to the next speed (10, 20, 40, 80), and further clicks
        /// stay at 80.
        /// </summary>
        private const float scrollSpeed1   = 10f;
        private const float scrollSpeed2   = 20f;
        private const float scrollSpeed3   = 40f;
        private const float scrollSpeed4   = 80f;
        [SerializeField] private AudioClip winSfx;
        [SerializeField] private AudioClip loseSfx;
        [SerializeField] private AudioClip badLetterSfx;
        [SerializeField] private AudioClip badLetterSfxBuzzer;
        [SerializeField] private AudioClip clappingSfx;
        [SerializeField] private List<AudioClip> VannaWinVos;
        [SerializeField] private WordBoard wordBoardPrefab;
        [SerializeField] private GameObject bigGoodScoreTextEffectPrefab;
        [SerializeField] private GameObject bigBadScoreTextEffectPrefab;
        [SerializeField] private AnimatorOneShotAnimation goalBannerPrefab;
        [SerializeField] private AnimatorOneShotAnimation readyGoBannerPrefab;
        [SerializeField] private AnimatorOneShotAnimation lowBubblesWarningBannerPrefab;
        [SerializeField] private Animator fireworksAnimationPrefab;
        [SerializeField] private BoosterManager m_boosterManager;
        [SerializeField] private LetterSequenceController m_letterSequenceController;
        [SerializeField] private ParticleEffectPoolable m_onBoardSuperSwapEffectPrefab;
        [SerializeField] private SolveThePuzzle m_solveThePuzzlePrefab;
        private SolveThePuzzle m_solveThePuzzle;
        [SerializeField] private GuessALetter m_guessALetterPrefab;
        private GuessALetter m_guessALetter;
        [SerializeField] private PhraseDatabase m_phraseDatabase;
        [SerializeField] private FakeBubbleLauncherFTUE m_fakeLauncherPrefab;
        [SerializeField] private WheelRandomizer m_wheelRandomizer;
        /// <summary>
        /// Added to score, so a negative value lowers it, when a wrong letter bubble finishes
        /// popping. This applies only while the BAD_LETTER_PENALTY constant is non-zero and no
        /// segment sweep is running.
        /// </summary>
        [SerializeField] private int badLetterScoreDeduction = -500;
        private bool m_showGoalPopup;
        /// <summary>
        /// Gates GainSuperFill on popped and dropped coloured bubbles; while false, those bubbles
        /// add nothing to the booster meter.
        /// </summary>
        private bool m_superFillEffectActive = true;
        private AnimatorPopup bubbleLauncherAnimator;
        private bool isLoadingComplete;
        /// <summary>
        /// Counts non-wrong LetterBubbles as the board adds them. It is reset in Initialize and
        /// never lowered when bubbles leave the board.
        /// </summary>
        private int totalCorrectLetters;
        /// <summary>
        /// Raised by correct letters that are popped, dropped or revealed through RevealLetter.
        /// IsSegmentClear compares it with totalCorrectLetters, so both counts at 0 already reads
        /// as clear.
        /// </summary>
        private int correctLettersCollected;
        /// <summary>
        /// Bubble type that SetupRandomLetters looks for in the level's bubble list before handing
        /// out letters from the shuffled groups.
        /// </summary>
        private const int RANDOM_LETTER_BUBBLE = 1009;
        /// <summary>
        /// Counts the first two UpdateCeilingPosition calls, which keep the ceiling artwork
        /// visible; every later call hides it.
        /// </summary>
        private int m_firstTimeCeiling;
        /// <summary>
        /// Set for the whole of NextSegmentSequence and read by isClearForWheel, so the wheel stays
        /// unavailable while the board is being swept.
        /// </summary>
        private bool m_segmentChanging;
        private int m_combo;
        private AnimatorOneShotAnimation goalBanner;
        private AnimatorOneShotAnimation readyGoBanner;
        private AnimatorOneShotAnimation lowBubblesWarningBanner;
        private Animator fireworksAnimation;
        private VannaShooter vannaShooter;
        private BuddyAnimation currentBuddy;
        private bool m_boosterActivating;
        private bool isSolvingThePuzzle;
        private int addedRows;
        private int originalTotalCorrectLetters;
        private int firstSegmentRowCount;
        private const int rowCountIntervalBetweenSegments = 2;
        /// <summary>
        /// Per-turn flags. StartTurn clears them; OnBubblePopped and OnBubbleDropped set them;
        /// EndTurn and IsValidCombo read them.
        /// </summary>
        private bool didPopBadLetter;
        private bool didDropBadLetter;
        private bool didPopGoodLetter;
        /// <summary>
        /// Null until the first StartTurn, so the low-bubbles banner cannot play on the opening
        /// turn.
        /// </summary>
        private int? previousBubbleCount;
        /// <summary>
        /// Per-turn pop counts that EndTurn zeroes after the combo check. m_numBubblesPopped counts
        /// every popped bubble, and the sand count covers only CoverBubble pops.
        /// </summary>
        private int m_numSandBubblesPopped;
        private int m_numBubblesPopped;
        /// <summary>
        /// Guards the intro scroll loop. If it is already set when IntroSequence runs, the scroll
        /// is skipped and the container stays where it was just placed.
        /// </summary>
        private bool m_isRunning;
        private bool isWinCheatActivated;
        /// <summary>
        /// Written only through the isClearForWheel setter; it is one of several conditions the
        /// getter combines.
        /// </summary>
        private bool m_wheelUnlocked = true;
        
        public ZallaVanBonusModeBubbleShooter(){}
        
        public event Action SegmentLoadedEvent;
        public bool isIntroSpinDone { get; set; }

        public event Action<int> ComboChangeEvent;
        public event Action<char> LetterRevealEvent;
        public event Action<Boolean> SolveThePuzzleCompleteEvent;
        public event Action SolveThePuzzleStartOutroEvent;
        public event Action<LetterType, int> StartGuessALetterEvent;
        public event Action<char> LetterGuessedEvent;
        public event Action ActivateIntroBoosterEvent;

        public FakeBubbleLauncherFTUE fakeLauncherPrefab
        {
            get { return m_fakeLauncherPrefab; }
        }
        public FakeBubbleLauncherFTUE launcherFake { get; set; }

        public WheelRandomizer wheelRandomizer
        {
            get { return m_wheelRandomizer; }
        }


        public bool ShowGoalPopup
        {
            get
            {
                return m_showGoalPopup;
            }

            set
            {
                m_showGoalPopup = value;
            }
        }

        /// <summary>
        /// Returns this same instance typed as the base BubbleShooter.
        /// </summary>
        public QuameVio.BubbleShooter.BubbleShooter bubbleShooter
        {
            get
            {
                return this;
            }
        }

        public bool SuperFillEffectActive
        {
            get
            {
                return m_superFillEffectActive;
            }

            set
            {
                m_superFillEffectActive = value;
            }
        }

        /// <summary>
        /// Created empty in Initialize and appended to by PurchaseLetter, which allows duplicates;
        /// it is null before Initialize runs.
        /// </summary>
        public List<char> lettersPurchased { get; set; }
        /// <summary>
        /// Correct letters still on the board. For example, 12 counted with 9 collected gives 3.
        /// </summary>
        public int goodLettersRemaining 
        {
            get
            {
                return totalCorrectLetters - correctLettersCollected;
            }
        }
        public bool isClearForWheel
        {
            get
            {
                // True only when the wheel is unlocked and the round is idle: no letter sequence
                // or reveal is playing, no bubble is popping, dropping or scheduled, no segment
                // change is underway, the queue is not empty, the launcher is not shooting or
                // locked, and the segment is not clear. The setter writes only the unlock flag, so
                // assigning true can still read back false while any of these conditions hold.
                return m_wheelUnlocked && !(letterSequenceController.isPlaying || wordBoard.isRevealingLetters || areThereBubblesScheduledToPop || areBubblesPopping || areBubblesDropping || m_segmentChanging || bubbleQueue.bubbleCount == 0 || bubbleLauncher.shootingLocked || bubbleLauncher.shooting || IsSegmentClear());
            }
            set
            {
                m_wheelUnlocked = value;
            }
        }

        public int combo
        {
            get
            {
                return m_combo;
            }
            set
            {
                int prevCombo = m_combo;
                // Clamps the combo to 0–5 and raises ComboChangeEvent only on a real change. For
                // example, ++combo at 5 asks for 6, clamps back to 5 and fires nothing.
                m_combo = Mathf.Clamp(value, 0, 5);
                if (prevCombo != m_combo && ComboChangeEvent != null)
                {
                    ComboChangeEvent(m_combo);
                }
            }
        }

        public BoosterManager boosterManager
        {
            get
            {
                return m_boosterManager;
            }
        }

        public LetterSequenceController letterSequenceController
        {
            get
            {
                return m_letterSequenceController;
            }
        }

        public WordBoard wordBoard { get; private set; }
        /// <summary>
        /// True from the end of NextSegmentSequence's first wait loop until its pop sweep
        /// completes. DeductBadLetterPoints reads it to score wrong letters as good during the
        /// sweep.
        /// </summary>
        public bool isDoingNextSegmentSequence { get; private set; }
        /// <summary>
        /// Set false in Initialize and true when ReplaceWrongBubbles starts; it wraps the field
        /// declared beside that method.
        /// </summary>
        private bool SpellCheckBoosterActive
        {
            get
            {
                return m_spellCheckBoosterActive;
            }

            set
            {
                m_spellCheckBoosterActive = value;
            }
        }

        #region Overrides
        /// <summary>
        /// Resets the letter counters and creates this round's UI objects from their prefabs. The
        /// word board must exist before Load, because Load calls wordBoard.Init, and the wheel
        /// randomizer is handed that same board instance. The launcher animator, shooter and buddy
        /// are fetched from components on or under bubbleLauncher, so the launcher must already be
        /// set up by base.Initialize.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            SpellCheckBoosterActive = false;
            totalCorrectLetters = 0;
            correctLettersCollected = 0;
            wordBoard = Instantiate(wordBoardPrefab);
            wheelRandomizer.wordBoard = wordBoard;
            readyGoBanner = Instantiate(readyGoBannerPrefab);
            lowBubblesWarningBanner = Instantiate(lowBubblesWarningBannerPrefab);
            fireworksAnimation = Instantiate(fireworksAnimationPrefab);

            // The goal banner is the only optional prefab here; IntroSequence checks goalBanner
            // before it plays the banner.
            if (goalBannerPrefab)
            {
                goalBanner = Instantiate(goalBannerPrefab);
            }

            m_guessALetter = Instantiate(m_guessALetterPrefab);
            m_solveThePuzzle = Instantiate(m_solveThePuzzlePrefab);
            bubbleLauncherAnimator = bubbleLauncher.GetComponentInChildren<AnimatorPopup>();
            vannaShooter = bubbleLauncher.GetComponent<VannaShooter>();
            currentBuddy = bubbleLauncher.GetComponent<BuddyLoader>().LoadBuddyAnimation();
            letterSequenceController.Init(this);
            lettersPurchased = new List<char>();
        }

        /// <summary>
        /// After a queue swap, aims the line for bubbles[1]. The count check keeps that index in
        /// range when one or no bubbles remain.
        /// </summary>
        private void HandleBubbleSwapEvent()
        {
            currentBuddy.PlaySwapAnimation();
            if (bubbleQueue.bubbleCount > 1)
            {
                (bubbleLauncher as ZallaVanBubbleLauncher).SetBubbleAimLineForBubble(bubbleQueue.bubbles[1].bubbleType);
            }
        }

        /// <summary>
        /// Detaches this class's handlers from the word board, the queue and TurnEndEvent before
        /// the base unbinds its own.
        /// </summary>
        protected override void UnBind()
        {
            wordBoard.GoodLetterRevealEvent -= OnGoodLetterRevealedOnWordBoard;
            wordBoard.BadLetterEvent -= OnBadLetterOnWordBoard;
            bubbleQueue.BubbleSwapEvent -= HandleBubbleSwapEvent;
            TurnEndEvent -= OnTurnEnd;
            base.UnBind();
        }

        /// <summary>
        /// Random letters are written into the level data before base.Load, so the board builds its
        /// bubbles with their final letter and wrongLetter values and OnBubbleAddedOnBoard counts
        /// correct letters from them. The phrase shown on the word board is picked from the
        /// database by the length of the level's answer. SetupRandomLetters, however, decides good
        /// and bad letters against the level's own answer string.
        /// </summary>
        public override void Load(ILevelData levelData)
        {
            if (levelData.bubbles == null)
            {
                LogIt.Error(this, "Why are we getting no bubbles with our level data?");
            }
            LevelData zallavanLevelData = levelData as LevelData;
            zallavanLevelData = SetupRandomLetters(zallavanLevelData);
            base.Load(zallavanLevelData);
            
            PhraseItem phraseItem = m_phraseDatabase.GetPhrase(zallavanLevelData.levelSettings.gameBoard.answer.Length);
            if(phraseItem == null)
            {
                LogIt.Error(this, "Phrase set not found for the number of letters specified on this level");
            }

            wordBoard.Init(phraseItem.answer, phraseItem.prompt);
            boosterManager.Init(zallavanLevelData.levelSettings.gameBoard.superFillRate, zallavanLevelData.levelSettings.gameBoard.superDrainRate, this);
            m_solveThePuzzle.Load(wordBoard);
            m_guessALetter.Load(wordBoard);
        }

        /// <summary>
        /// The first two calls show the ceiling artwork and later ones hide it. For example, the
        /// counter goes 0 → 1 → 2, and the third call onward takes the else branch.
        /// </summary>
        protected override void UpdateCeilingPosition()
        {
            base.UpdateCeilingPosition();

            if (m_firstTimeCeiling < 2)
            {
                CeilingArtworkVisible(true);
                m_firstTimeCeiling++;
            }
            else
            {
                CeilingArtworkVisible(false);
            }
        }

        /// <summary>
        /// Toggles every MeshRenderer under the ceiling; it logs an error instead when none is
        /// found.
        /// </summary>
        void CeilingArtworkVisible(bool visible)
        {
            MeshRenderer[] artwork = board.ceiling.gameObject.GetComponentsInChildren<MeshRenderer>();
            if (artwork.Length > 0)
            {
                for(int i = 0; i < artwork.Length; i++)
                {
                    artwork[i].enabled = visible;
                }
            }
            else
            {
                LogIt.Error(this, "Ceiling artwork has changed.  This needs fixing.");
            }
        }

        /// <summary>
        /// One-shot handler that removes itself, then counts the distinct non-space characters in
        /// the answer phrase. For example, "SEA SALT" yields S, E, A, L, T, which is 5.
        /// </summary>
        void OnIntroEnded()
        {
            IntroEvent -= OnIntroEnded;
            List<char> possibleLetters = new List<char>();
            for (int i = 0; i < wordBoard.answerPhrase.Length; i++)
            {
                if(!possibleLetters.Contains(wordBoard.answerPhrase[i]) && wordBoard.answerPhrase[i] != ' ')
                {
                    possibleLetters.Add(wordBoard.answerPhrase[i]);
                }
            }
            UserLevelStats.correctLettersTotal = possibleLetters.Count;
        }

        /// <summary>
        /// Every board bubble gets the lock and unlock handlers that track scheduled pops; removal
        /// undoes them. Only letter bubbles not marked wrong add to totalCorrectLetters.
        /// </summary>
        protected override void OnBubbleAddedOnBoard(IBubble bubble)
        {
            base.OnBubbleAddedOnBoard(bubble);

            bubble.LockEvent += OnBubbleScheduledToPop;
            bubble.UnlockEvent += OnRemoveBubbleScheduledToPop;

            LetterBubble zallavanBubble = bubble as LetterBubble;
            if (zallavanBubble != null)
            {
                if (!zallavanBubble.wrongLetter)
                {
                    totalCorrectLetters++;
                }
            }
        }

        protected override void OnBubbleRemovedOnBoard(IBubble bubble)
        {
            base.OnBubbleRemovedOnBoard(bubble);

            bubble.LockEvent -= OnBubbleScheduledToPop;
            bubble.UnlockEvent -= OnRemoveBubbleScheduledToPop;
        }

        /// <summary>
        /// Resolves an arbitrary letter before base.OnBubblePopped and before the checks below, so
        /// the mission report and the later MatchUpLetter use the resolved letter. A popped wrong
        /// letter sets didPopBadLetter only while the segment is not yet clear, which keeps the
        /// end-of-turn penalty from firing on a finished segment.
        /// </summary>
        protected override void OnBubblePopped(IBubble bubble)
        {
            ArbitraryLetterBubble arbitraryLetterBubble = bubble as ArbitraryLetterBubble;
            if (arbitraryLetterBubble != null)
            {
                // If we are a quantum letter bubble and our current letter appears in the puzzle
                // and is unsolved then explicitly evolve into the correct letter.
                arbitraryLetterBubble.letter = wordBoard.GetFreeLetter(arbitraryLetterBubble.letter);
            }

            base.OnBubblePopped(bubble);
            m_numBubblesPopped++;
            LetterBubble zallavanBubble = bubble as LetterBubble;
            if (zallavanBubble != null)
            {
                MissionManager.Instance.ReportLetterCollected(zallavanBubble.letter);

                if (!zallavanBubble.wrongLetter)
                {
                    correctLettersCollected++;
                    UserLevelStats.correctLettersComplete++;
                    didPopGoodLetter = true;
                }
                else if (!IsSegmentClear())
                {
                    didPopBadLetter = true;

                }
            }
            // Cover bubbles count as sand pops; IsValidCombo uses that count to reject turns that
            // popped only sand.
            CoverBubble cover = bubble as CoverBubble;
            if (cover != null)
            {
                m_numSandBubblesPopped++;
            }
            PlusBubble plus = bubble as PlusBubble;
            if (plus)
            {
                UserLevelStats.plusBubblesPopped++;
            }

            // Coloured bubbles report their colour mask and, when the super-fill effect is active,
            // feed the booster meter from the bubble's world position.
            if(bubble as ColoredBubbleBase != null)
            {
                MissionManager.Instance.ReportBubblePopped(bubble.bubbleColorMask);
                if (SuperFillEffectActive)
                {
                    boosterManager.GainSuperFill(bubble.gameObject.transform.position);
                }
            }
        }

        /// <summary>
        /// Letter scoring waits for the pop animation to end rather than the pop itself. Wrong
        /// letters deduct, correct ones award, and both are passed to the word board's
        /// MatchUpLetter.
        /// </summary>
        protected override void OnBubblePopEnded(IBubble bubble)
        {
            base.OnBubblePopEnded(bubble);

            LetterBubble letterBubble = bubble as LetterBubble;
            if (letterBubble != null)
            {
                if (letterBubble.wrongLetter)
                {
                    DeductBadLetterPoints(letterBubble);
                }
                else
                {
                    AwardGoodLetterPoints(letterBubble);
                }
                wordBoard.MatchUpLetter((char)letterBubble.letter);
            }
        }

        private void OnBadLetterOnWordBoard(char letter)
        {
        }

        private void OnGoodLetterRevealedOnWordBoard(char letter)
        {
            vannaShooter.PlayGoodLetterAnimation();
        }

        /// <summary>
        /// Adds the bubble's raw popScore with no combo multiplier, since CalculateScore gives
        /// letter bubbles 0.
        /// </summary>
        private void AwardGoodLetterPoints(LetterBubble letterBubble)
        {
            int bubbleScore = letterBubble.popScore;
            score += bubbleScore;
            SpawnScoreAtPosition(bubbleScore, letterBubble, false, bigGoodScoreTextEffectPrefab);
        }

        private void DeductBadLetterPoints(LetterBubble letterBubble)
        {
            // During the segment sweep, a wrong letter is scored as a good one and is not counted
            // as incorrect.
            if (isDoingNextSegmentSequence)
            {
                AwardGoodLetterPoints(letterBubble);
                return;
            }
            UserLevelStats.incorrectLettersPopped++;

            if (GameConstants.ints["BAD_LETTER_PENALTY"] != 0)
            {
                int bubbleScore = badLetterScoreDeduction;
                score += bubbleScore;
                SpawnScoreAtPosition(bubbleScore, letterBubble, false, bigBadScoreTextEffectPrefab);
            }
        }

        /// <summary>
        /// Mirrors OnBubblePopped for falling bubbles, with some differences. A wrong letter always
        /// sets didDropBadLetter whatever the segment state, and drops add nothing to
        /// m_numBubblesPopped, the sand count or plus-bubble stats.
        /// </summary>
        protected override void OnBubbleDropped(IBubble bubble)
        {
            ArbitraryLetterBubble arbitraryLetterBubble = bubble as ArbitraryLetterBubble;
            if (arbitraryLetterBubble != null)
            {
                // If we are a quantum letter bubble and our current letter appears in the puzzle
                // and is unsolved then explicitly evolve into the correct letter.
                arbitraryLetterBubble.letter = wordBoard.GetFreeLetter(arbitraryLetterBubble.letter);
            }

            base.OnBubbleDropped(bubble);
            LetterBubble zallavanBubble = bubble as LetterBubble;
            if (zallavanBubble != null)
            {
                MissionManager.Instance.ReportLetterCollected(zallavanBubble.letter);
                if (!zallavanBubble.wrongLetter)
                {
                    correctLettersCollected++;
                    UserLevelStats.correctLettersComplete++;
                    didPopGoodLetter = true;
                }
                else
                {
                    didDropBadLetter = true;
                }
            }

            if (bubble as ColoredBubbleBase != null)
            {
                MissionManager.Instance.ReportBubbleDropped(bubble.bubbleColorMask);
                if (SuperFillEffectActive)
                {
                    boosterManager.GainSuperFill(bubble.gameObject.transform.position);
                }
            }
        }

        /// <summary>
        /// Letter points for drops apply only when the base WillAwardScoreOnBubbleDrop allows them.
        /// A dropped wrong letter earns no deduction, but it still reaches MatchUpLetter.
        /// </summary>
        protected override void OnBubbleDropEnded(IBubble bubble)
        {
            base.OnBubbleDropEnded(bubble);

            if (WillAwardScoreOnBubbleDrop())
            {
                LetterBubble letterBubble = bubble as LetterBubble;
                if (letterBubble != null)
                {
                    if (!letterBubble.wrongLetter)
                    {
                        AwardGoodLetterPoints(letterBubble);
                    }
                    wordBoard.MatchUpLetter((char)letterBubble.letter);
                }
            }
        }

        /// <summary>
        /// One-shot pop-end handler that detaches itself and returns the bubble to the pool.
        /// </summary>
        void OnLandedBubbleForcePopEnded(IBubble landedBubble)
        {
            landedBubble.PopEndEvent -= OnLandedBubbleForcePopEnded;
            PoolManager.PoolObject(landedBubble.gameObject);
        }
        
        /// <summary>
        /// Refreshes the aim line for the new active bubble; an empty queue skips this because
        /// activeBubble would have nothing to describe.
        /// </summary>
        protected virtual void OnTurnEnd()
        {
            if (bubbleQueue.bubbleCount > 0)
            {
                (bubbleLauncher as ZallaVanBubbleLauncher).SetBubbleAimLineForBubble(bubbleQueue.activeBubble.bubbleType);
            }
        }

        protected override void OnBubbleThrown(IBubble thrownBubble)
        {
            vannaShooter.PlayThrowAnimation();
            base.OnBubbleThrown(thrownBubble);
        }

        /// <summary>
        /// Moves every renderer of the launched firework bubble onto the named sorting layer so it
        /// draws in that layer's order.
        /// </summary>
        protected override void OnFireworkBubbleLaunched(IBubble launchedBubble)
        {
            base.OnFireworkBubbleLaunched(launchedBubble);

            // Get the layers off of the renders
            Renderer[] renders = launchedBubble.gameObject.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renders.Length; i++)
            {
                renders[i].sortingLayerName = "BubbleQueueMiddle";
            }
        }

        /// <summary>
        /// Clears last turn's letter flags before base.StartTurn. The low-bubbles banner plays only
        /// when the queue goes from 6 at the previous turn start to exactly 5 now. So 7→6 and 5→4
        /// do nothing, while 6→5 plays it.
        /// </summary>
        public override void StartTurn()
        {
            didPopBadLetter = false;
            didPopGoodLetter = false;
            didDropBadLetter = false;
            this.DisplayLowBubblesFTUE();

            if (bubbleQueue.bubbleCount == 5 && (previousBubbleCount != null && previousBubbleCount == 6))
            {
                lowBubblesWarningBanner.Play();

            }

            previousBubbleCount = bubbleQueue.bubbleCount;
            base.StartTurn();
        }

        /// <summary>
        /// The combo is judged before the per-turn pop counts are zeroed below; zeroing them first
        /// would make every turn invalid. The penalty applies when the segment is not clear, a bad
        /// letter was popped and no good letter was; dropped bad letters never trigger it.
        /// Unanchored bubbles are dropped after base.EndTurn.
        /// </summary>
        public override void EndTurn()
        {
            if (IsValidCombo())
            {
                ++combo;

            }
            else
            {
                combo = 0;
            }

            if (!IsSegmentClear() && (!didPopGoodLetter && didPopBadLetter))
            {
                if (GameConstants.ints["BAD_LETTER_PENALTY"] != 0)
                {
                    boosterManager.LoseSuperFill();
                }
                if (badLetterSfx)
                {
                    AudioManager.instance.PlaySoundEffect(badLetterSfx);
                }
                vannaShooter.PlayBadLetterAnimation();
            }

            m_numSandBubblesPopped = 0;
            m_numBubblesPopped = 0;

            base.EndTurn();
            DropUnanchoredBubbles();
        }

        /// <summary>
        /// A turn counts for the combo when bubbles are still being removed, more than one bubble
        /// popped, and not all pops were sand. With the penalty constant on, a popped bad letter
        /// also breaks the combo. For example, 3 pops with 2 of them sand is valid, while 2 pops
        /// that are both sand is not.
        /// </summary>
        private bool IsValidCombo()
        {
            bool isValidCombo = false;
            if (GameConstants.ints["BAD_LETTER_PENALTY"] != 0)
            {
                if (IsBubbleBeingRemoved() && !OnlySandBubblesPopped() && m_numBubblesPopped > 1 && !didPopBadLetter)
                {
                    isValidCombo = true;
                }
            }else if (IsBubbleBeingRemoved() && !OnlySandBubblesPopped() && m_numBubblesPopped > 1)
            {
                isValidCombo = true;
            }
            return isValidCombo;
        }

        /// <summary>
        /// True while any bubble is dropping, popping or scheduled to pop. EndTurn calls this while
        /// those animations are usually still running.
        /// </summary>
        private bool IsBubbleBeingRemoved()
        {
            if (areBubblesDropping || areBubblesPopping || areThereBubblesScheduledToPop)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For example, 2 sand out of 2 pops returns true, 2 sand out of 3 returns false, and 0
        /// sand returns false.
        /// </summary>
        private bool OnlySandBubblesPopped()
        {
            if (m_numSandBubblesPopped > 0 && m_numBubblesPopped == m_numSandBubblesPopped)
            {
                return true;
            }
            return false;
        }

        protected override int CalculateScore(IBubble bubble)
        {
            // Letter bubbles award no points here; their score is handled in the Pop/Drop ended functions
            LetterBubble letterBubble = bubble as LetterBubble;
            if (letterBubble != null)
            {
                return 0;
            }

            // Mathf.Max keeps the base score when the combo is 0 or 1. For example, popScore 10
            // with combo 0 gives 10, and with combo 3 gives 30.
            int score = Mathf.Max(bubble.popScore, bubble.popScore * combo);
            return score;
        }
        #endregion

        #region Boss Mission
        public bool IsSegmentClear()
        {
            return totalCorrectLetters == correctLettersCollected;
        }
        #endregion

        #region IntroSequence
        /// <summary>
        /// Locks shooting and waits for letter reveals and bubble animations to settle, then runs
        /// the fill modifier at 0.10 until the sweep is done and restores it to 1.0. The shooting
        /// lock set here is not released by this method.
        /// </summary>
        protected IEnumerator NextSegmentSequence()
        {
            bubbleLauncher.shootingLocked = true;
            m_segmentChanging = true;
            while (letterSequenceController.isPlaying
                || wordBoard.isRevealingLetters
                || areBubblesDropping
                || areThereBubblesScheduledToPop
                || areBubblesPopping)
            {
                yield return null;
            }

            boosterManager.fillMod = 0.10f;

            isDoingNextSegmentSequence = true;
            if (IsGameWon())
            {
                vannaShooter.PlayWinAnimation();
                currentBuddy.PlayCelebrateAnimation();
                if (winSfx)
                {
                    AudioManager.instance.PlaySoundEffect(winSfx);
                }
            }
            else
            {
                vannaShooter.PlaySegmentClearAnimation();
                currentBuddy.PlayExcitedAnimation();
            }
            UserLevelStats.segmentsComplete++;
            int bubblesPopped = 0;
            float interval = 0.1f;
            int lowestBubbleRow = board.lastOccupiedRow;
            int topRow = board.firstOccupiedRow;
            // A negative last occupied row means the board is empty, so the sweep is skipped.
            if (lowestBubbleRow >= 0)
            {
                // Sweeps from the bottom row up. Layer 0 is checked first, and layer 1 is used
                // when that cell is empty.
                for (int i = lowestBubbleRow; i >= topRow; i--)
                {
                    for (int j = 0; j < board.colCount; j++)
                    {
                        IBubble bubble = board.GetCell(j, i, 0);
                        if (bubble == null)
                        {
                            bubble = board.GetCell(j, i, 1);
                        }
                        if (bubble != null && !bubble.isDropped && !bubble.isPopped && !bubble.isScheduledToPop)
                        {
                            LetterBubble zallavanBubble = bubble as LetterBubble;
                            if (zallavanBubble != null)
                            {
                                zallavanBubble.isSegmentCleared = true;
                                // Letter bubbles become default-type bubbles before popping, so
                                // the sweep pops no letters. Plus bubbles are told not to award a
                                // bubble.
                                bubble = ReplaceLetterBubbleWithNormalBubble(zallavanBubble);
                            }

                            PlusBubble plusBubble = bubble as PlusBubble;
                            if (plusBubble != null)
                            {
                                plusBubble.awardBubbleOnPop = false;
                            }
                            // bubblesPopped counts rows, not bubbles, so each row pops 0.1 s after
                            // the one below. With rows 8 down to 3, row 8 pops at 0 s and row 3 at
                            // 0.5 s.
                            bubble.SchedulePop(bubblesPopped * interval);
                        }
                    }

                    bubblesPopped++;
                }
            }

            // The sweep only returns once every scheduled pop has finished, and only then are the
            // fill rate and flags restored.
            while (areThereBubblesScheduledToPop || areBubblesPopping)
            {
                yield return null;
            }

            boosterManager.fillMod = 1.0f;
            m_segmentChanging = false;
            isDoingNextSegmentSequence = false;
        }

        /// <summary>
        /// The queue size and turn count are stored before the sweep and base win sequence run.
        /// Clapping, fireworks, a 1 s wait and a randomly picked voice clip follow; Random.Range
        /// with an int upper bound excludes the count, so every list index can be picked.
        /// </summary>
        protected override IEnumerator WinSequence()
        {
            // Save off bubble numbers for perfect calc in post-win stats screen
            UserLevelStats.bubblesRemaining = bubbleLauncher.bubbleQueue.bubbleCount;
            UserLevelStats.bubblesUsed = turnCount;

            yield return StartCoroutine(NextSegmentSequence());


            yield return StartCoroutine(base.WinSequence());

            // Big clap for letters.
            if (clappingSfx)
            {
                AudioManager.instance.PlaySoundEffect(clappingSfx);
            }

            // turn on fireworks
            fireworksAnimation.SetBool("On", true);

            yield return new WaitForSeconds(1f);

            // voice over (from a random list)
            if (VannaWinVos != null && VannaWinVos.Count > 0)
            {
                AudioManager.instance.PlaySoundEffect(VannaWinVos[UnityEngine.Random.Range(0, VannaWinVos.Count)]);
            }

            yield return new WaitForSecondsOrClick(0.5f);
        }

        /// <summary>
        /// Waits for reveals and bubble animations to finish, plays the lose sound and animations,
        /// runs the base sequence, then holds for 2.5 s.
        /// </summary>
        protected override IEnumerator LoseSequence()
        {
            while (wordBoard.isRevealingLetters
                || areBubblesDropping
                || areThereBubblesScheduledToPop
                || areBubblesPopping)
            {
                yield return null;
            }

            if (loseSfx)
            {
                AudioManager.instance.PlaySoundEffect(loseSfx);
            }

            vannaShooter.PlayLoseAnimation();
            currentBuddy.PlayLoseAnimation();

            yield return StartCoroutine(base.LoseSequence());
            yield return new WaitForSeconds(2.5f);
            
        }

        /// <summary>
        /// Places the bubble container at the world y of the screen's bottom-left corner and
        /// scrolls it up by board.GetScrollAmount(10), with bubble colliders off during the move.
        /// It then shows the word board and the launcher, reveals the puzzle, plays the goal and
        /// ready banners, and finally waits on the intro booster.
        /// </summary>
        protected override IEnumerator IntroSequence()
        {
            bubbleLauncher.introIsPlaying = true;

            // Start the board scroll off screen (at least the segment train)
            float bottomOfScreen = Camera.main.ScreenToWorldPoint(Vector3.zero).y;
            Vector3 newPos = board.bubbleContainer.position;
            newPos.y = bottomOfScreen;
            board.bubbleContainer.position = newPos;

            // Get our scroll amount, which is the total distance to the target position.
            float scrollAmount = board.GetScrollAmount(10);
            Vector3 targetPosition = board.bubbleContainer.position + Vector3.up * scrollAmount;

            Vector3 direction = (targetPosition - board.bubbleContainer.position).normalized;

            // Disable the colliders on all of our bubble cells.
            IBubble[] spawnedBubbles = board.cells;
            for (int i = 0; i < spawnedBubbles.Length; i++)
            {
                if (spawnedBubbles[i] != null)
                {
                    spawnedBubbles[i].collider2d.enabled = false;
                }
            }

            float scrollSpeed = scrollSpeed1;
            if (!m_isRunning)
            {
                m_isRunning = true;
                while (this.gameObject != null)
                {
                    yield return null;

                    if (Input.GetMouseButtonDown(0))
                    {
                        if (scrollSpeed == scrollSpeed1)
                        {
                            // Scroll two times faster
                            scrollSpeed = scrollSpeed2;
                        }
                        else if (scrollSpeed == scrollSpeed2)
                        {
                            // Scroll four times faster
                            scrollSpeed = scrollSpeed3;
                        }
                        else
                        {
                            // Scroll eight times faster
                            scrollSpeed = scrollSpeed4;
                        }
                    }

                    // Moves speed × deltaTime along the fixed direction. A step that would reach
                    // or pass the target is clamped to the remaining distance, so the container
                    // stops exactly on it. A step of zero length, such as when deltaTime is 0,
                    // ends the scroll where it is.
                    float distanceFromTarget = (targetPosition - board.bubbleContainer.position).magnitude;
                    Vector3 moveDelta = direction * scrollSpeed * Time.deltaTime;
                    if (moveDelta.magnitude <= float.Epsilon)
                    {
                        break;
                    }

                    if (moveDelta.magnitude >= distanceFromTarget)
                    {
                        moveDelta = Vector3.ClampMagnitude(moveDelta, distanceFromTarget);
                        board.bubbleContainer.position += moveDelta;
                        break;
                    }
                    else
                    {
                        board.bubbleContainer.position += moveDelta;
                    }
                }
                m_isRunning = false;
            }

            // Enable the colliders on all of our bubble cells.
            for (int i = 0; i < spawnedBubbles.Length; i++)
            {
                if (spawnedBubbles[i] != null)
                {
                    spawnedBubbles[i].collider2d.enabled = true;
                }
            }


            // Sequence to show the wordBoard and the launcher
            // wordBoard
            wordBoard.popup.isOn = true;
            while (wordBoard.popup.isTransitioningIn)
            {
                yield return null;
            }

            // bubbleLauncherAnimator
            bubbleLauncherAnimator.isOn = true;
            while (bubbleLauncherAnimator.isTransitioningIn)
            {
                yield return null;
            }

            // Play the puzzle popup and do the letterReveal happening.
            yield return new WaitForSeconds(1f);
            wordBoard.RevealPuzzle();
            while (wordBoard.isDoingInitialiReveal)
            {
                yield return null;
            }
            // Prize banner
            if (goalBanner && ShowGoalPopup)
            {
                goalBanner.Play();

                // A click ends the goal banner early through DispatchEndEvent, and the flag makes
                // sure that is sent only once.
                bool dismissBanner = false;
                while (goalBanner.isPlaying)
                {
                    if (!dismissBanner && Input.GetMouseButtonDown(0))
                    {
                        dismissBanner = true;
                        goalBanner.DispatchEndEvent();
                    }

                    yield return null;
                }
            }

            // Ready banner
            readyGoBanner.Play();

            while (readyGoBanner.isPlaying)
            {
                yield return null;
            }

            // The intro does not finish until SetBoosterActivating(false) is called by whatever
            // handles ActivateIntroBoosterEvent.
            m_boosterActivating = true;
            if (ActivateIntroBoosterEvent != null)
            {
                ActivateIntroBoosterEvent();
            }
            
            while (m_boosterActivating)
            {
                yield return null;
            }
            bubbleLauncher.introIsPlaying = false;
        }

        #endregion

        #region Booster Methods

        /// <summary>
        /// Disables input and opens the puzzle keyboard with the cancel button hidden on request.
        /// It subscribes three handlers that each remove themselves once their path completes.
        /// </summary>
        public void SolveThePuzzle(SolveThePuzzleKeyboard keyboard, bool hideClose = false)
        {
            this.isSolvingThePuzzle = true;
            this.inputEnabled = false;
            this.PlayContinueAttemptsAnimations();
            keyboard.HideCancelButton(hideClose);
            m_solveThePuzzle.Intro(keyboard);
            m_solveThePuzzle.CompleteEvent += OnSolveThePuzzleCompleteEvent;
            m_solveThePuzzle.StartOutroEvent += OnSolveThePuzzleStartOutroEvent;
            m_solveThePuzzle.CancelEvent += OnSolveThePuzzleCancelEvent;
            wordBoard.SetKeyboardOn(true);
        }

        private void OnSolveThePuzzleStartOutroEvent()
        {
            m_solveThePuzzle.StartOutroEvent -= OnSolveThePuzzleStartOutroEvent;
            wordBoard.SetKeyboardOn(false);
            if (SolveThePuzzleStartOutroEvent != null)
            {
                SolveThePuzzleStartOutroEvent();
            }
        }

        private void OnSolveThePuzzleCancelEvent()
        {
            m_solveThePuzzle.CompleteEvent -= OnSolveThePuzzleCompleteEvent;
            m_solveThePuzzle.CancelEvent -= OnSolveThePuzzleCancelEvent;
            this.isSolvingThePuzzle = false;
            if (SolveThePuzzleCompleteEvent != null)
            {
                SolveThePuzzleCompleteEvent(false);
            }
        }

        /// <summary>
        /// isSolvingThePuzzle is cleared before the event is raised, so listeners already see it
        /// false. Input is not re-enabled here.
        /// </summary>
        private void OnSolveThePuzzleCompleteEvent(bool correctGuess)
        {
            m_solveThePuzzle.CompleteEvent -= OnSolveThePuzzleCompleteEvent;
            m_solveThePuzzle.CancelEvent -= OnSolveThePuzzleCancelEvent;

            if(correctGuess)
            {
                vannaShooter.PlayWinAnimation();
                currentBuddy.PlayCelebrateAnimation();
                if (winSfx)
                {
                    AudioManager.instance.PlaySoundEffect(winSfx);
                }
            }
            else
            {
                vannaShooter.PlayLoseAnimation();
            }
            this.isSolvingThePuzzle = false;

            if (SolveThePuzzleCompleteEvent != null)
            {
                SolveThePuzzleCompleteEvent(correctGuess);
            }
        }

        public void SetBoosterActivating(bool isOn)
        {
            m_boosterActivating = isOn;
        }

        /// <summary>
        /// Listeners run before lettersToGuess is stored, so they see the previous count.
        /// </summary>
        public void SignalStartGuessALetter(LetterType letterType, int letterCount)
        {
            if (StartGuessALetterEvent != null)
            {
                StartGuessALetterEvent(letterType, letterCount);
            }

            lettersToGuess = letterCount;
        }

        #region GuessALetter
        /// <summary>
        /// Reads lettersToGuess set by SignalStartGuessALetter, so that call must come first.
        /// </summary>
        public void StartGuessALetter(GuessALetterKeyboard keyboard, LetterType letterType)
        {
            m_guessALetter.Intro(keyboard, letterType, lettersToGuess);
            m_guessALetter.LetterGuessedEvent += OnLetterGuessedEvent;
            wordBoard.SetKeyboardOn(true);
        }

        public int lettersToGuess { get; set; }

        /// <summary>
        /// Each guess reveals its letter with the normal bad-letter sound rather than the buzzer,
        /// then briefly unpauses the game. The keyboard closes and the event fires, carrying only
        /// the last letter, once the count reaches 0 or below. For example, starting at 2, the
        /// first guess leaves 1 and stays subscribed, and the second closes it.
        /// </summary>
        private void OnLetterGuessedEvent(char letterGuessed)
        {
            RevealLetter(letterGuessed, false);
            --lettersToGuess;
            StartCoroutine(UnpauseForMoment());
            if (lettersToGuess <= 0)
            {
                wordBoard.SetKeyboardOn(false);
                m_guessALetter.LetterGuessedEvent -= OnLetterGuessedEvent;
                if (LetterGuessedEvent != null)
                {
                    LetterGuessedEvent(letterGuessed);
                }
            }
        }

        /// <summary>
        /// Ends with paused set true whatever it was before, after a 0.1 s window of play.
        /// </summary>
        IEnumerator UnpauseForMoment()
        {
            paused = false;
            yield return new WaitForSeconds(.1f);
            paused = true;
        }

        #endregion

        private void PlayContinueAttemptsAnimations()
        {
            vannaShooter.PlayIdleAnimation();
            currentBuddy.PlayExcitedAnimation();
        }


        /// <summary>
        /// Also drives vannaShooter.isWorried in Update.
        /// </summary>
        public override bool IsCloseToLosing()
        {
            return bubbleQueue.bubbleCount <= 5;
        }

        public void PurchaseLetter(char letter)
        {
            lettersPurchased.Add(letter);
        }

        /// <summary>
        /// Updates the word board first. A letter missing from the answer phrase gets the buzzer
        /// when guessALetter is true and the normal bad sound otherwise. Every letter bubble on the
        /// board with this letter, wrong or not, is swapped for a default bubble; only correct ones
        /// add to the collected count. If that clears the segment, input is disabled and the turn
        /// ends at once.
        /// </summary>
        public void RevealLetter(char letter, bool guessALetter = false)
        {
            wordBoard.MatchUpLetter(letter);

            if (!wordBoard.answerPhrase.Contains(letter.ToString()))
            {
                if (guessALetter)
                {
                    if (badLetterSfxBuzzer)
                    {
                        AudioManager.instance.PlaySoundEffect(badLetterSfxBuzzer);
                    }
                }
                else if (badLetterSfx)
                {
                    AudioManager.instance.PlaySoundEffect(badLetterSfx);
                }

                vannaShooter.PlayBadLetterAnimation();
            }

            IBubble[] cells = board.cells;
            foreach (IBubble bubble in cells)
            {
                LetterBubble zallavanBubble = bubble as LetterBubble;
                if (zallavanBubble != null &&  zallavanBubble.letter == letter)
                {
                    if (!zallavanBubble.wrongLetter)
                    {
                        correctLettersCollected++;
                    }
                    ReplaceLetterBubbleWithNormalBubble(zallavanBubble);
                }
            }
            if (LetterRevealEvent != null)
            {
                LetterRevealEvent(letter);
            }

            if (IsSegmentClear())
            {
                inputEnabled = false;
                EndTurn();
            }
            didMakeAMove = true;
        }

        /// <summary>
        /// This function replaces a LetterBubble with either a regular bubble, or a bubble of your choice.
        /// </summary>
        /// <param name="existingBubble">The bubble to switch out</param>
        /// <param name="specialType">This defaults to a normal bubble, or you can pass in a bubbleType for your custom bubble</param>
        private IBubble ReplaceLetterBubbleWithNormalBubble(IBubble existingBubble, int specialType = 1, bool playSuperPopEffect = false)
        {
            // The new bubble comes from the pool and loads the old bubble's save data, so SetCell
            // places it at the column, row and layer read from that data. Its type is then
            // overwritten with specialType.
            GameObject bubblePrefab = bubbleDatabase.GetBubblePrefab(specialType);
            GameObject bubblePoolable = PoolManager.GetInstance(bubblePrefab);
            IBubble newBubble = bubblePoolable.GetComponent<IBubble>();

            newBubble.board = board;
            newBubble.Load((Dictionary<string, object>)existingBubble.GetSaveData());
            newBubble.bubbleType = specialType;
            // With the effect, the board swap is deferred to a coroutine, so the returned bubble
            // is not yet on the board when this method returns.
            if(playSuperPopEffect)
            {
                GameObject bubbleFX = PoolManager.GetInstance(m_onBoardSuperSwapEffectPrefab.gameObject);
                bubbleFX.transform.SetParent(newBubble.bubbleArt.transform, false);
                // The effect is parented to the new bubble's art but positioned at the old
                // bubble's art in world space.
                bubbleFX.transform.position = new Vector3(existingBubble.bubbleArt.gameObject.transform.position.x, existingBubble.bubbleArt.gameObject.transform.position.y, existingBubble.bubbleArt.gameObject.transform.position.z);
                bubbleFX.transform.localRotation = Quaternion.identity;
                bubbleFX.transform.localScale = Vector3.one;

                ParticleEffectPoolable fx = bubbleFX.GetComponentInChildren<ParticleEffectPoolable>();
                // Used when the effect has no particle component; otherwise the particle system's
                // main duration is used.
                float waitTime = 1.2f;
                if (fx != null)
                {
                    fx.Play();
                    waitTime = fx.particleSystem.main.duration;
                }
                StartCoroutine(DoReplaceLetterBubbleWithNormalBubbleEffect(existingBubble, newBubble, waitTime, bubbleFX));
            }
            else
            {
                board.RemoveCell(existingBubble.col, existingBubble.row, existingBubble.layer);
                PoolManager.PoolObject(existingBubble.gameObject);
                board.SetCell(newBubble.col, newBubble.row, newBubble, newBubble.layer);
            }

            return newBubble;
        }

        /// <summary>
        /// Removes and pools the old bubble after 0.1 s and places the new one 0.1 s later. It
        /// pools the effect after waitTime, so the whole swap takes about 0.2 s plus waitTime.
        /// </summary>
        private IEnumerator DoReplaceLetterBubbleWithNormalBubbleEffect(IBubble existingBubble, IBubble newBubble, float waitTime, GameObject newSpawn)
        {
            yield return new WaitForSeconds(.1f);
            board.RemoveCell(existingBubble.col, existingBubble.row, existingBubble.layer);
            PoolManager.PoolObject(existingBubble.gameObject);
            yield return new WaitForSeconds(.1f);
            board.SetCell(newBubble.col, newBubble.row, newBubble, newBubble.layer);
            yield return new WaitForSeconds(waitTime);
            PoolManager.PoolObject(newSpawn); 
        }

        #endregion

        #region Abstract and Virtual Methods
        public override void Pause()
        {
            base.Pause();
            // Scaled time runs 10,000 times slower rather than stopping: 1 real second advances
            // game time by 0.0001 s. Resume and OnDestroy set it back to 1.
            Time.timeScale = 0.0001f;
        }

        public override void Resume()
        {
            base.Resume();
            Time.timeScale = 1f;
        }

        public override bool IsGameWon()
        {
            // isWinCheatActivated overrides the base win check whenever it is set.
            if (isWinCheatActivated)
            {
                return true;
            }

            return base.IsGameWon();
        }

        /// <summary>
        /// The two wheel methods differ only in the flag they pass to GetTargetWedge.
        /// </summary>
        public int GenerateSuperWheelTargetWedge()
        {
            return wheelRandomizer.GetTargetWedge(false);
        }
        public int GenerateIapWheelTargetWedge()
        {
            return wheelRandomizer.GetTargetWedge(true);
        }
        #endregion

        #region UnityMethods
        private void Update()
        {
            bubbleLauncher.superFilling = boosterManager.isSuperFilling;
            // The shooter looks worried when 5 or fewer bubbles remain, unless the game is won or
            // a puzzle solve is open.
            vannaShooter.isWorried = IsCloseToLosing() && !IsGameWon() && !isSolvingThePuzzle;

            // Angles above 105 face left, angles strictly between 0 and 75 face right, and
            // everything else faces the middle. For example, 110 gives left, 30 gives right, and
            // 90 or 0 gives middle.
            if (bubbleLauncher.angle > 105)
            {
                vannaShooter.direction = VannaShooter.Direction.left;
            }
            else if (bubbleLauncher.angle > 0 && bubbleLauncher.angle < 75)
            {
                vannaShooter.direction = VannaShooter.Direction.right;
            }
            else
            {
                vannaShooter.direction = VannaShooter.Direction.middle;
            }
        }
        #endregion
        #region Cheats
        public void GiveBubbleCheat(int bubbleId)
        {
        }
        #endregion

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Time.timeScale = 1f;
        }

        // Looks up the lists of letters defined on the level and applies them.
        // The randomness of the custom letters is level based, not grid body based - which allows us to use the predefined bubbles
        // with a special and unique case to update with critical random letters
        private LevelData SetupRandomLetters(LevelData zallavanLevelData)
        {
            // Each group index maps to a shuffled copy of its usable letters, and listOfIndexes
            // holds one read cursor per group.
            Dictionary<int, List<RandomLetterInfo>> randomLetterBubblesDictionary = new Dictionary<int, List<RandomLetterInfo>>();
            List<int> listOfIndexes = new List<int>();

            // Setup a copy of our random letter list in the level with usable letters
            if (zallavanLevelData.randomLetterBubbles != null && zallavanLevelData.randomLetterBubbles.Length > 0)
            {
                for(int j = 0; j < zallavanLevelData.randomLetterBubbles.Length; j++)
                {
                    // A group with no letters gets no dictionary entry, but it still gets a cursor
                    // below, so cursor positions keep matching group indexes.
                    if (zallavanLevelData.randomLetterBubbles[j].LetterList != null && zallavanLevelData.randomLetterBubbles[j].LetterList.Count > 0)
                    {
                        List<RandomLetterInfo> tempRandomLetterList = new List<RandomLetterInfo>();
                        for (int i = 0; i < zallavanLevelData.randomLetterBubbles[j].LetterList.Count; i++)
                        {
                            if (!string.IsNullOrEmpty(zallavanLevelData.randomLetterBubbles[j].LetterList[i].LetterValueString))
                            {
                                // Empty strings and "?" entries are left out, and only clones go
                                // into the shuffled list, so the level's own lists keep their
                                // order.
                                if (zallavanLevelData.randomLetterBubbles[j].LetterList[i].LetterValueString != "?")
                                {
                                    tempRandomLetterList.Add(RandomLetterInfo.GetClone(zallavanLevelData.randomLetterBubbles[j].LetterList[i]));
                                }
                            }
                        }
                        Utils.MiscUtils.ShuffleList(tempRandomLetterList);
                        randomLetterBubblesDictionary.Add(j, tempRandomLetterList);
                    }
                    // One cursor per group, kept or not, starting at -1 so the first pre-increment
                    // reads entry 0. The cursor list is indexed by group index.
                    listOfIndexes.Add(-1);
                }
            }

            //Iterate through our cell unit data in import level to find all our random bubbles and give them letters to match their group id
            if (randomLetterBubblesDictionary.Count > 0)
            {
                if (zallavanLevelData.bubbles!= null && zallavanLevelData.bubbles.Count > 0)
                {
                    for (int i = 0; i < zallavanLevelData.bubbles.Count; i++)
                    {
                        if(zallavanLevelData.bubbles[i].bubbleType == RANDOM_LETTER_BUBBLE)
                        {
                            Dictionary<string, object> bubbleData = zallavanLevelData.bubbles[i].bubbleData;
                            if (bubbleData.ContainsKey("zallavan_randomletterindex"))
                            {
                                // Convert.ToInt32 accepts the boxed numeric forms a deserialized
                                // dictionary can hold, such as long or double.
                                int groupIndex = Convert.ToInt32(bubbleData["zallavan_randomletterindex"]);
                                listOfIndexes[groupIndex]++;
                                int letterBubbleIndex = randomLetterBubblesDictionary[groupIndex][listOfIndexes[groupIndex]].LetterBubbleId;
                                // A letter is marked wrong when its string does not occur in the
                                // level's answer. For example, with the answer "CAT NAP", the
                                // letter A is good and Z is wrong.
                                bool setWrongLetter = !IsPartOfAnswer(zallavanLevelData, RandomLetterInfo.GetStringFromLetterBubbleId(letterBubbleIndex));
                                // Only keys already present in the bubble data are overwritten; a
                                // bubble without "zallavan_Letter" or "zallavan_wrongLetter" keeps its old
                                // value for that field.
                                if (bubbleData.ContainsKey("zallavan_Letter"))
                                    bubbleData["zallavan_Letter"] = letterBubbleIndex;
                                if (bubbleData.ContainsKey("zallavan_wrongLetter"))
                                    bubbleData["zallavan_wrongLetter"] = setWrongLetter;
                                zallavanLevelData.bubbles[i].bubbleData = bubbleData;
                            }
                        }
                    }
                }
            }
            return zallavanLevelData;
        }

        // We go to the answer to our puzzle and determine if we are adding a good letter to our answer.
        private bool IsPartOfAnswer(LevelData zallavanLevelData, string value)
        {
            if(String.IsNullOrEmpty(value))
            {
                return false;
            }
            bool returnValue = zallavanLevelData.levelSettings.gameBoard.answer.Contains(value);
            return returnValue;
        }

        /// <summary>
        /// Flags the booster as active, then replaces bubbles after the given delay.
        /// </summary>
        public void ReplaceWrongBubbles(float delay)
        {
            SpellCheckBoosterActive = true;
            StartCoroutine(DoReplaceWrongBubbles(delay));
        }

        private bool m_spellCheckBoosterActive;

        private IEnumerator DoReplaceWrongBubbles(float delay)
        {
            yield return new WaitForSeconds(delay);
            List<IBubble> bubblesThatCanBeReplaced = new List<IBubble>();

            // Searches the rows from rowCount − maxRowsOnScreen, floored at 0, up to rowCount. For
            // example, with 20 rows and 12 on screen it searches rows 8 through 20.
            int bottomRow = board.rowCount;
            int topRow = board.rowCount - board.maxRowsOnScreen;
            if (topRow < 0)
            {
                topRow = 0;
            }

            // Only cells whose bubbleType equals one of these ids become candidates for
            // replacement.
            List<int> legalSwapBubbleIds = new List<int> { 1, 6, 8, 1002, 12, 16 };
            
            for (int i = 0; i < board.cells.Length; i++)
            {
                if (board.cells[i] != null && board.cells[i].row >= topRow && board.cells[i].row <= bottomRow)
                {
                    for (int j = 0; j < legalSwapBubbleIds.Count; j++)
                    {
                        if (board.cells[i].bubbleType == legalSwapBubbleIds[j])
                        {
                            bubblesThatCanBeReplaced.Add(board.cells[i]);
                            // Pushing j past the end stops the inner loop after the first match,
                            // so each cell is added once.
                            j = legalSwapBubbleIds.Count + 1;
                        }
                    }
                }
            }

            // The replacement count comes from game constants and is raised to at least 1.
            int numberToReplace = GameConstants.ints["ONBOARDSUPER_BUBBLESTOREPLACE"];
            if (numberToReplace < 1)
            {
                numberToReplace = 1;

            }

            int bubbleTypeToReplaceTo = GameConstants.ints["ONBOARDSUPER_BUBBLEID_TOREPLACEWITH"];

            if (bubblesThatCanBeReplaced.Count > 0)
            {
                // When fewer candidates exist than requested, it warns and replaces all of them
                // instead.
                if (bubblesThatCanBeReplaced.Count < numberToReplace)
                {
                    LogIt.Warn(this, "On board Super Booster - Was trying to replace more legal bubbles than we found.");
                    numberToReplace = bubblesThatCanBeReplaced.Count;
                }

                // Each pass swaps a random candidate, with the effect, to the configured type and
                // removes it from the list so it cannot be chosen twice. For example, 5 candidates
                // with 3 requested leaves 2 untouched. An emptied list sets the count to −1 to
                // stop the loop.
                do
                {
                    int randomIndex = UnityEngine.Random.Range(0, bubblesThatCanBeReplaced.Count);
                    ReplaceLetterBubbleWithNormalBubble(bubblesThatCanBeReplaced[randomIndex], bubbleTypeToReplaceTo, true);
                    bubblesThatCanBeReplaced.RemoveAt(randomIndex);
                    numberToReplace--;
                    if (bubblesThatCanBeReplaced.Count == 0)
                    {
                        numberToReplace = -1;
                    }
                } while (numberToReplace > 0);
            }
            else
            {
                LogIt.Warn(this, "On Board Super Booster - Could not find enough bubbles to replace.");
            }
        }
    }
}
