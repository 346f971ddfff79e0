using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using Utils;


namespace QuameVio.ZallaVan
{
	public class ZallaVanBubbleShooter : SegmentedBubbleShooter, IZallaVanBubbleShooter
	{
		private const float scrollSpeed1 = 10f;
		private const float scrollSpeed2 = 20f;
		private const float scrollSpeed3 = 40f;
		private const float scrollSpeed4 = 80f;

		[SerializeField]
		private AudioClip winSfx;
		[SerializeField]
		private AudioClip loseSfx;
		[SerializeField]
		private AudioClip badLetterSfx;
        [SerializeField]
		private AudioClip badLetterSfxBuzzer;
		[SerializeField]
		private AudioClip clappingSfx;
		[SerializeField]
		private List<AudioClip> VannaWinVos;

		[SerializeField]
		private WordBoard wordBoardPrefab;

		[SerializeField]
		private int badLetterScoreDeduction = -500;
		[SerializeField]
		private GameObject bigGoodScoreTextEffectPrefab;
		[SerializeField]
		private GameObject bigBadScoreTextEffectPrefab;

		[SerializeField]
		private AnimatorOneShotAnimation goalBannerPrefab;
		[SerializeField]
		private AnimatorOneShotAnimation readyGoBannerPrefab;
		[SerializeField]
		private AnimatorOneShotAnimation lowBubblesWarningBannerPrefab;
		[SerializeField]
		private Animator fireworksAnimationPrefab;

		[SerializeField]
		private BoosterManager m_boosterManager;
		[SerializeField]
		private LetterSequenceController m_letterSequenceController;

		[SerializeField]
		private ParticleEffectPoolable m_onBoardSuperSwapEffectPrefab;

		[SerializeField]
		private SolveThePuzzle m_solveThePuzzlePrefab;
		private SolveThePuzzle m_solveThePuzzle;

		[SerializeField]
		private GuessALetter m_guessALetterPrefab;
		private GuessALetter m_guessALetter;

		[SerializeField]
		private FakeBubbleLauncherFTUE m_fakeLauncherPrefab;
		
		[SerializeField]
		private WheelRandomizer m_wheelRandomizer;

		private bool m_showGoalPopup = false;

		private bool m_superFillEffectActive = true;

		public QuameVio.BubbleShooter.BubbleShooter bubbleShooter
		{
			get
			{
				return this;
			}
		}
		public bool isIntroSpinDone { get; set; }

		public event Action<int> ComboChangeEvent;
		public event Action<char> LetterRevealEvent;

		public event Action<bool> SolveThePuzzleCompleteEvent;
		public event Action SolveThePuzzleStartOutroEvent;

		public event Action<LetterType, int> StartGuessALetterEvent;
		public event Action<char> LetterGuessedEvent;

		public event Action ActivateIntroBoosterEvent;

		public List<char> lettersPurchased { get; set; }

		private AnimatorPopup bubbleLauncherAnimator;

		private bool isLoadingComplete;
		private int totalCorrectLetters;
		private int correctLettersCollected;
		private int levelCorrectLetters;

		public FakeBubbleLauncherFTUE fakeLauncherPrefab { get { return m_fakeLauncherPrefab; } }

		public FakeBubbleLauncherFTUE launcherFake { get; set; }

		public WheelRandomizer wheelRandomizer { get { return m_wheelRandomizer; } }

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

		// Can be set to false by posttest groups, so it can be overridden.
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

		public int goodLettersRemaining
		{
			get
			{
				return levelCorrectLetters - correctLettersCollected;
			}
		}

		private const int RANDOM_LETTER_BUBBLE = 1009;

		public bool isClearForWheel
		{
			get
			{
				// The wheel is only clear when nothing is animating, popping or shooting, bubbles
				// remain, and the segment is not finished. The setter only toggles the unlock
				// flag.
				if (!m_wheelUnlocked)
				{
					return false;
				}
				return ! (letterSequenceController.isPlaying ||
						wordBoard.isRevealingLetters ||
						areThereBubblesScheduledToPop ||
						areBubblesPopping ||
						areBubblesDropping ||
						m_segmentChanging ||
						bubbleQueue.bubbleCount == 0 ||
						bubbleLauncher.shootingLocked ||
						bubbleLauncher.shooting || 
						IsSegmentClear());
			}
			set
			{
				m_wheelUnlocked = value;
			}
		}

		private int m_firstTimeCeiling = 0;
		private bool m_segmentChanging = false;

		private int m_combo = 0;
		private bool m_wheelUnlocked = true;

		public int combo
		{
			get
			{
				return m_combo;
			}
			set
			{
				int previous = m_combo;
				m_combo = Mathf.Clamp(value, 0, 5);
				if (previous != m_combo)
				{
					if(ComboChangeEvent != null)
					{
						ComboChangeEvent(m_combo);
					}
				}
			}
		}
		public BoosterManager boosterManager { get { return m_boosterManager; } }
		public LetterSequenceController letterSequenceController { get { return m_letterSequenceController; } }

		public WordBoard wordBoard { get; private set; }

		public bool isDoingNextSegmentSequence { get; private set; }

		private AnimatorOneShotAnimation goalBanner;
		private AnimatorOneShotAnimation readyGoBanner;
		private AnimatorOneShotAnimation lowBubblesWarningBanner;
		private Animator fireworksAnimation;

		private VannaShooter vannaShooter;
		private BuddyAnimation currentBuddy;

		private bool m_boosterActivating = false;

		private bool isSolvingThePuzzle = false;

		private bool m_spellCheckBoosterActive = false;

		private int addedRows;
		private int originalTotalCorrectLetters;
		private int firstSegmentRowCount;
		private const int rowCountIntervalBetweenSegments = 2;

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

		protected override void Initialize()
		{
			SpellCheckBoosterActive = false;
			base.Initialize();

			totalCorrectLetters = 0;
			correctLettersCollected = 0;

			wordBoard = Instantiate<WordBoard>(wordBoardPrefab);

			wheelRandomizer.wordBoard = wordBoard;

			readyGoBanner = Instantiate(readyGoBannerPrefab);
			lowBubblesWarningBanner = Instantiate(lowBubblesWarningBannerPrefab);

			fireworksAnimation = Instantiate(fireworksAnimationPrefab);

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

		private void HandleBubbleSwapEvent()
		{
			// Play Vanna swap animation.
			currentBuddy.PlaySwapAnimation();

			// Change aim line color for next bubble
			if (bubbleQueue.bubbleCount > 1)
			{
				(bubbleLauncher as ZallaVanBubbleLauncher).SetBubbleAimLineForBubble(bubbleQueue.bubbles[1].bubbleType);
			}
		}

		protected override void UnBind()
		{
			wordBoard.GoodLetterRevealEvent -= OnGoodLetterRevealedOnWordBoard;
			wordBoard.BadLetterEvent -= OnBadLetterOnWordBoard;

			// Listen for bubble swap event
			bubbleQueue.BubbleSwapEvent -= HandleBubbleSwapEvent;

			// Set aim line for next bubble
			TurnEndEvent -= OnTurnEnd;

			base.UnBind();
		}

		public override void Load(ILevelData levelData)
		{
			if (levelData.bubbles == null)
			{
				LogIt.Error(this, "Why are we getting no bubbles with our level data?");
			}

			LevelData zallavanLevelData = levelData as LevelData;

			// Pick letters for randomletter bubbles, and replace the letterbubble ids to match
			zallavanLevelData = SetupRandomLetters(zallavanLevelData);

			base.Load(zallavanLevelData);

			wordBoard.Init(zallavanLevelData.levelSettings.gameBoard.answer,
							zallavanLevelData.levelSettings.gameBoard.cluePrompt);

			boosterManager.Init(zallavanLevelData.levelSettings.gameBoard.superFillRate,
								zallavanLevelData.levelSettings.gameBoard.superDrainRate,
								this);

			// Load solve the puzzle booster
			m_solveThePuzzle.Load(wordBoard);

			// Load guess a letter booster
			m_guessALetter.Load(wordBoard);

			PutOtherSegmentsOnBoard(zallavanLevelData);
		}

		private float[] MapWeights(WheelWedgeDatabase wheelWedgeDatabase)
		{
			float[] weights = new float[wheelWedgeDatabase.wedgeData.Length];

			for (int i = 0; i < wheelWedgeDatabase.wedgeData.Length; i++)
			{
				weights[i] = wheelWedgeDatabase.wedgeData[i].weightIndex;
			}

			return weights;
		}

		private void PutOtherSegmentsOnBoard(LevelData levelData)
		{
			// Snapshot the correct-letter count of the first segment alone, taken before the other
			// segments are added and counted.
			originalTotalCorrectLetters = totalCorrectLetters;

			// How many rows does the first segment occupy on the board?
			firstSegmentRowCount = board.lastOccupiedRow - board.firstOccupiedRow + 1;

			// Next put all the other segments on the board
			// The first occupied row should be right after the first segment
			int totalLoadedRows = board.lastOccupiedRow + 1;

			// The number of additional rows the level generated in its height
			int additionalLevelRows = levelData.rowCount - totalLoadedRows;

			// Calculate the number of rows to add
			int rowsFromIntervals = (segments.Count - 1) * rowCountIntervalBetweenSegments;
			// The rows inserted at the top are the level's unused height plus the gaps between
			// segments. RemoveOtherSegmentsFromBoard removes this same amount, so both must agree.
			addedRows = additionalLevelRows + rowsFromIntervals;

			// Create the rows on the board
			board.InsertRows(0, addedRows);

			int index = 0;

			// Skip the put of the first segment since it's already on the board
			for (int i = segments.Count - 1; i >= 1; i--)
			{
				int rowIndexOffset = index * rowCountIntervalBetweenSegments;
				// Row offset for segment i stacks it above the ones placed before it. With 3
				// segments and rowCountIntervalBetweenSegments = 2, segment 2 (index 0) gets
				// offset 0, and segment 1 (index 1) gets 2 + 1 * segmentRowCount.
				rowIndexOffset += ((segments.Count - 1) - i) * segmentRowCount;

				// Get the segment of the board and place it on the board
				List<IBubble> segment = segments[i];

				foreach (IBubble bubble in segment)
				{
					bubble.row += rowIndexOffset;

					bubble.gameObject.SetActive(true);
					board.SetCell(bubble.col, bubble.row, bubble, bubble.layer);
				}

				++index;
			}

			// levelCorrectLetters keeps the count for all segments, which goodLettersRemaining
			// uses. totalCorrectLetters is reset later to the first segment only.
			levelCorrectLetters = totalCorrectLetters;

			// Listen for when the bubbles are finished being put on the board
			IntroEvent += OnIntroEnded;
		}

		private void RemoveOtherSegmentsFromBoard()
		{
			// Reset the total letter count so we don't count the other segments
			totalCorrectLetters = originalTotalCorrectLetters;

			int index = 0;

			for (int i = segments.Count - 1; i >= 1; i--)
			{
				int rowIndexOffset = index * rowCountIntervalBetweenSegments;
				// This must compute exactly the same offset as PutOtherSegmentsOnBoard did, or the
				// removed bubbles end up with the wrong row and the wrong cell is cleared.
				rowIndexOffset += ((segments.Count - 1) - i) * segmentRowCount;

				// Get the segment of the board and remove it the board
				List<IBubble> segment = segments[i];
				foreach (IBubble bubble in segment)
				{
					board.RemoveCell(bubble.col, bubble.row, bubble.layer);
					bubble.gameObject.SetActive(false);
					bubble.row -= rowIndexOffset;
				}

				++index;
			}

			// Remove the extra rows that form the second segment
			// Remove the difference now since we got the segment
			board.RemoveRows(0, addedRows);

			// Get the offset to move all bubbles down
			float offset = board.GetScrollAmount(firstSegmentRowCount, true);

			// Move down all the bubbles. This is because we will add/remove rows
			// and that in turn shifts all visuals up/down
			board.bubbleContainer.position += Vector3.up * offset;

			UpdateFirstRowIndex();
			UpdateCeilingPosition();
		}

		protected override void UpdateCeilingPosition()
		{
			base.UpdateCeilingPosition();

			// Hide the ceiling art work whilst there are more segments on the board
			if(m_firstTimeCeiling < 2)
			{
				CeilingArtworkVisible(true);
				m_firstTimeCeiling++;
			}
			else if (currentSegmentIndex < segmentCount - 1)
			{
				CeilingArtworkVisible(false);
			}
			else
			{
				CeilingArtworkVisible(true);
			}
		}

		private void CeilingArtworkVisible(bool visible)
		{
			MeshRenderer[] renderer = board.ceiling.gameObject.GetComponentsInChildren<MeshRenderer>();

			// Hard coded - So if number of grey boxes on level changes - let them know.
			if (renderer.Length > 0)
            {
				for (int k = 0; k < renderer.Length; k++)
				{
					renderer[k].enabled = visible;
				}
			}
			else
            {
				LogIt.Error(this, "Ceiling artwork has changed.  This needs fixing.");
			}
		}

		private void OnIntroEnded()
		{
			IntroEvent -= OnIntroEnded;

			// Record level stats
			UserLevelStats.segmentsTotal = segments.Count;

			List<char> letters = new List<char>();
			// Counts distinct non-space characters in the phrase, so repeated letters are counted
			// once.
			for (int i = 0; i < wordBoard.answerPhrase.Length; i++)
			{
				if (!letters.Contains(wordBoard.answerPhrase[i]) && wordBoard.answerPhrase[i] != ' ')
				{
					letters.Add(wordBoard.answerPhrase[i]);
				}
			}

			UserLevelStats.correctLettersTotal = letters.Count;
		}

		protected override void OnBubbleAddedOnBoard(IBubble bubble)
		{
			base.OnBubbleAddedOnBoard(bubble);

			bubble.LockEvent += OnBubbleScheduledToPop;
			bubble.UnlockEvent += OnRemoveBubbleScheduledToPop;

			LetterBubble letter = bubble as LetterBubble;
			if (letter != null)
			{
				if (!letter.wrongLetter)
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

		private int m_numSandBubblesPopped = 0;
        private int m_numBubblesPopped = 0;

        protected override void OnBubblePopped(IBubble bubble)
		{
			base.OnBubblePopped(bubble);

			m_numBubblesPopped++;

			// A letter bubble has popped
			LetterBubble letter = bubble as LetterBubble;
			if (letter != null)
			{
				// Report to mission controller
				MissionManager.Instance.ReportLetterCollected(letter.letter);

				// We hit the right bubble
				if (!letter.wrongLetter)
				{
					correctLettersCollected++;

					// Level stats
					UserLevelStats.correctLettersComplete++;
					didPopGoodLetter = true;
				}
				//we hit a bad letter
				else
				{
					//log incorrect letters
					UserLevelStats.incorrectLettersPopped++;
					// A wrong letter popped as the segment finishes is not flagged. This avoids a
					// penalty and a bad-letter animation on the winning shot.
					if (!IsSegmentClear()) //Added as Countin an incorrect End Letter with Game Won was marking as Analyics as a Mistake
						didPopBadLetter = true;
				}
			}

			CoverBubble sand = bubble as CoverBubble;
			if (sand != null)
			{
				m_numSandBubblesPopped++;
			}

			PlusBubble plus = bubble as PlusBubble;
			if (plus)
			{
				UserLevelStats.plusBubblesPopped++;
			}

			// Trying to particularly only do effects for colored bubbles (not sand, rainbows, or letters)
			ColoredBubbleBase cb = bubble as ColoredBubbleBase;
			if (cb != null)
			{
				// Report to mission controller
				MissionManager.Instance.ReportBubblePopped(bubble.bubbleColorMask);

				if(SuperFillEffectActive)
				{
					boosterManager.GainSuperFill(bubble.gameObject.transform.position);
				}
			}
		}

		protected override void OnBubblePopEnded(IBubble bubble)
		{
			base.OnBubblePopEnded(bubble);

			LetterBubble letter = bubble as LetterBubble;
			if (letter != null)
			{
				if (letter.wrongLetter)
				{
					DeductBadLetterPoints(letter);
				}
				else
				{
					AwardGoodLetterPoints(letter);
				}
				wordBoard.MatchUpLetter((char)letter.letter);
			}
		}

		private void OnBadLetterOnWordBoard(char letter)
		{
		}

		private void OnGoodLetterRevealedOnWordBoard(char letter)
		{
			vannaShooter.PlayGoodLetterAnimation();
		}

		private void AwardGoodLetterPoints(LetterBubble letterBubble)
		{
			int newPoints = letterBubble.popScore;

			score += newPoints;
			SpawnScoreAtPosition(newPoints,
									letterBubble,
									false,
									bigGoodScoreTextEffectPrefab);
		}

		private void DeductBadLetterPoints(LetterBubble letterBubble)
		{
			// During the segment-clear sweep, leftover wrong letters are scored as good ones
			// rather than penalised.
			if(isDoingNextSegmentSequence)
			{
				AwardGoodLetterPoints(letterBubble);
				return;
			}

			// The penalty and its score popup only apply when the BAD_LETTER_PENALTY constant is
			// non-zero.
			if (GameConstants.ints["BAD_LETTER_PENALTY"] != 0)
			{
				score += badLetterScoreDeduction;
				SpawnScoreAtPosition(badLetterScoreDeduction,
										letterBubble,
										false,
										bigBadScoreTextEffectPrefab);
			}
		}

		protected override void OnBubbleDropped(IBubble bubble)
		{
			base.OnBubbleDropped(bubble);

			// A letter bubble has dropped
			LetterBubble letter = bubble as LetterBubble;
			if (letter != null)
			{
				// Report to mission controller
				MissionManager.Instance.ReportLetterCollected(letter.letter);

				// We hit the right bubble
				if (!letter.wrongLetter)
				{
					correctLettersCollected++;

					// Level stats
					UserLevelStats.correctLettersComplete++;
					didPopGoodLetter = true;
				}
				//we hit a bad letter
				else
				{
					didDropBadLetter = true;
				}
			}



			// Trying to particularly only do effects for colored bubbles (not sand, rainbows, or letters)
			ColoredBubbleBase cb = bubble as ColoredBubbleBase;
			if (cb != null)
			{
				// Report to mission controller
				MissionManager.Instance.ReportBubbleDropped(bubble.bubbleColorMask);

				if(SuperFillEffectActive)
				{
					boosterManager.GainSuperFill(bubble.gameObject.transform.position);
				}
			}
		}

		protected override void OnBubbleDropEnded(IBubble bubble)
		{
			base.OnBubbleDropEnded(bubble);
			if (WillAwardScoreOnBubbleDrop())
			{
				LetterBubble letter = bubble as LetterBubble;
				if (letter != null)
				{
					if (!letter.wrongLetter)
					{
						AwardGoodLetterPoints(letter);
					}
					wordBoard.MatchUpLetter((char)letter.letter);
				}
			}
		}

		protected override void OnBubbleLandedOnBoard(IBubble landedBubble)
		{
			base.OnBubbleLandedOnBoard(landedBubble);

			// If this bubble has landed on the bottom row (row = 10) without scheduling
			// itself to pop, that means it is floating and is not anchored anywhere
			// on the board. Remove it from the board automatically.
			if (landedBubble.row == 10 &&
				!landedBubble.isPopped &&
				!landedBubble.isDropped &&
				!landedBubble.isScheduledToPop)
			{
				// Remove it from the board without matching up the cells
				board.RemoveCell(landedBubble.col, landedBubble.row, landedBubble.layer);

				// Make it slide down and shrink then pop off
				landedBubble.PopEndEvent += OnLandedBubbleForcePopEnded;
				landedBubble.Pop();
			}
		}

		// For pooling the landed bubble that fell off the board
		private void OnLandedBubbleForcePopEnded(IBubble landedBubble)
		{
			landedBubble.PopEndEvent -= OnLandedBubbleForcePopEnded;
			PoolManager.PoolObject(landedBubble.gameObject);
		}

		protected virtual void OnTurnEnd()
		{
			// Change aim line color for next bubble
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

		protected override void OnFireworkBubbleLaunched(IBubble launchedBubble)
		{
			base.OnFireworkBubbleLaunched(launchedBubble);

			Renderer [] renderer = launchedBubble.gameObject.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < renderer.Length; i++)
            {
				renderer[i].sortingLayerName = "BubbleQueueMiddle";
			}
		}
		
		private bool m_isRunning;

        public override void StartTurn()
        {
			didPopBadLetter = false;
			didPopGoodLetter = false;
			didDropBadLetter = false;
            this.DisplayLowBubblesFTUE();

			// The warning fires only on the turn the queue goes from 6 to 5. previousBubbleCount
			// is null on the first turn, so it never fires then.
			if(bubbleQueue.bubbleCount == 5 && previousBubbleCount == 6 )
			{
				lowBubblesWarningBanner.Play();
			}
			previousBubbleCount = bubbleQueue.bubbleCount;
            base.StartTurn();
        }

        private void Update()
		{
			// Tell the launcher whether super fill is active
			bubbleLauncher.superFilling = boosterManager.isSuperFilling;
			vannaShooter.isWorried = IsCloseToLosing() && !IsGameWon() && !isSolvingThePuzzle;

			// Angles above 105 face left and angles strictly between 0 and 75 face right.
			// Everything else, including exactly 0 and 75 to 105, faces the middle.
			if (bubbleLauncher.angle > 105f)
			{
				vannaShooter.direction = VannaShooter.Direction.left;
			}
			else if (bubbleLauncher.angle > 0f && bubbleLauncher.angle < 75f)
			{
				vannaShooter.direction = VannaShooter.Direction.right;
			}
			else
			{
				vannaShooter.direction = VannaShooter.Direction.middle;
			}
		}
		public int lettersToGuess { get; set; }

		public void PurchaseLetter(char letter)
		{
			lettersPurchased.Add(letter);
		}

		public override void EndTurn()
		{
			// combo is clamped to 0..5 by its setter, so a long streak caps at 5 and change events
			// only fire on real changes.
			if (IsValidCombo())
			{
				combo++;
			}
			else
			{
				combo = 0;
			}
			// The penalty only applies on a turn that popped a bad letter and no good one, while
			// the segment is still unfinished.
			if (!IsSegmentClear() && !didPopGoodLetter && didPopBadLetter)
			{
				if (GameConstants.ints["BAD_LETTER_PENALTY"] != 0)
				{
					boosterManager.LoseSuperFill();
				}
				if (badLetterSfx) AudioManager.instance.PlaySoundEffect(badLetterSfx);
				vannaShooter.PlayBadLetterAnimation();
			}

			m_numSandBubblesPopped = 0;
			m_numBubblesPopped = 0;

			base.EndTurn();

			// Runs after base.EndTurn so any bubble left floating by this turn's removals is
			// dropped.
			DropUnanchoredBubbles();
		}

		private bool didPopGoodLetter;
		private bool didPopBadLetter;
		private bool didDropBadLetter;
		private int? previousBubbleCount = null;

		// Valid combo is populating more than one bubble and non of them are letters. Ex: 1 or more cover, bubble, and/or is powerup
		private bool IsValidCombo()
		{
			bool isValid = false;

			if (GameConstants.ints["BAD_LETTER_PENALTY"] != 0)
			{
				// With the penalty on, a turn that popped a bad letter also breaks the combo.
				if (IsBubbleBeingRemoved() && !OnlySandBubblesPopped() && m_numBubblesPopped > 1 && !didPopBadLetter)
				{
					isValid = true;
				}
			}
			else
            {
				if (IsBubbleBeingRemoved() && !OnlySandBubblesPopped() && m_numBubblesPopped > 1)
				{
					isValid = true;
				}
			}
			return isValid;
		}

		private bool IsBubbleBeingRemoved()
        {
			if (areBubblesDropping || areBubblesPopping || areThereBubblesScheduledToPop)
			{
				return true;
			}
			return false;
		}

		private bool OnlySandBubblesPopped()
		{
			// True only when at least one bubble popped and all of them were sand. Popping nothing
			// does not count as "only sand".
			if(m_numSandBubblesPopped > 0 && m_numBubblesPopped == m_numSandBubblesPopped)
            {
				return true;
            }
			return false;
		}

		protected override int CalculateScore(IBubble bubble)
		{
			LetterBubble letter = bubble as LetterBubble;
			if (letter != null)
			{
				return 0;
			}

			// Letters score nothing here; their points come from AwardGoodLetterPoints. Max keeps
			// a zero combo from scoring 0. For example, popScore 10 at combo 3 gives 30, and at
			// combo 0 gives 10.
			int adjustedScore = Mathf.Max(bubble.popScore, bubble.popScore * combo);
			return adjustedScore;
		}

		public override bool IsSegmentClear()
		{
			return totalCorrectLetters == correctLettersCollected;
		}

		protected override IEnumerator NextSegmentSequence()
		{
			// Freeze the game
			bubbleLauncher.shootingLocked = true;

			m_segmentChanging = true;

			// Wait for any additional effects that might have played to go away
			while (letterSequenceController.isPlaying ||
					wordBoard.isRevealingLetters ||
					areBubblesDropping ||
					areThereBubblesScheduledToPop ||
					areBubblesPopping)
			{
				yield return null;
			}

			// Super fill gain is reduced to a tenth during the sweep and restored after it.
			boosterManager.fillMod = .1f;

			isDoingNextSegmentSequence = true;

			if (IsGameWon())
            {
				vannaShooter.PlayWinAnimation();
				currentBuddy.PlayCelebrateAnimation();
				if (winSfx) AudioManager.instance.PlaySoundEffect(winSfx);
			}
            else
            {
				vannaShooter.PlaySegmentClearAnimation();
				currentBuddy.PlayExcitedAnimation();
			}


			// Record level stats
			UserLevelStats.segmentsComplete++;

			int rowsPopped = 0;
			float interval = .1f;
			int lowestBubbleRow = board.lastOccupiedRow;
			int highestBubbleRow = board.firstOccupiedRow;

			// lastOccupiedRow is negative on an empty board, so the sweep is skipped.
			if (lowestBubbleRow >= 0)
			{
				// Rows pop from the bottom up, each 0.1 seconds after the one below. On 4 occupied
				// rows the top row starts at 0.3 seconds.
				for (int i = lowestBubbleRow; i >= highestBubbleRow; i--)
				{
					for (int j = 0; j < board.colCount; ++j)
					{
						IBubble bubble = board.GetCell(j, i);

						if (bubble == null)
						{
							// Falls back to layer 1 when layer 0 of the cell is empty.
							bubble = board.GetCell(j, i, 1);
						}

						if (bubble != null && !bubble.isDropped && !bubble.isPopped && !bubble.isScheduledToPop)
						{
							LetterBubble letter = bubble as LetterBubble;
							if (letter != null)
							{
								// Remaining letters become normal bubbles before popping, so the
								// sweep does not reveal letters or apply letter scoring.
								letter.isSegmentCleared = true;
								bubble = ReplaceLetterBubbleWithNormalBubble(letter, 1, false);
							}

							// Make sure to not award the bubble when the plus pops
							if (bubble is PlusBubble)
							{
								(bubble as PlusBubble).awardBubbleOnPop = false;
							}

							bubble.SchedulePop((float)rowsPopped * interval);
						}
					}
					rowsPopped++;
				}
			}

			while (areThereBubblesScheduledToPop || areBubblesPopping)
			{
				yield return null;
			}

			boosterManager.fillMod = 1f;

			m_segmentChanging = false;

			isDoingNextSegmentSequence = false;
		}

		protected override IEnumerator WinSequence()
		{
			UserLevelStats.bubblesRemaining = bubbleLauncher.bubbleQueue.bubbleCount;
			UserLevelStats.bubblesUsed = turnCount;

			// First pop the remaining bubbles on the board

			yield return StartCoroutine(NextSegmentSequence());

			yield return StartCoroutine(base.WinSequence());

			// Play the clapping
			int clappingID = -1;
			if (clappingSfx) AudioManager.instance.PlaySoundEffect(clappingSfx);

			// Play the fireworks animation
			fireworksAnimation.SetBool("On", true);

			yield return new WaitForSeconds(1.0f);

			if(VannaWinVos != null && VannaWinVos.Count > 0)
			{
				// Random.Range with int arguments excludes the upper bound, so every clip in the
				// list can be picked.
				AudioManager.instance.PlaySoundEffect(VannaWinVos[UnityEngine.Random.Range(0, VannaWinVos.Count)]);
			}

			yield return new WaitForSecondsOrClick(.5f);
		}

		protected override IEnumerator LoseSequence()
		{
			// Wait for any additional effects that might have played to go away
			while (wordBoard.isRevealingLetters ||
					areBubblesDropping ||
					areThereBubblesScheduledToPop ||
					areBubblesPopping)
			{
				yield return null;
			}

			if (loseSfx) AudioManager.instance.PlaySoundEffect(loseSfx);
			vannaShooter.PlayLoseAnimation();
            currentBuddy.PlayLoseAnimation();
            yield return StartCoroutine(base.LoseSequence());

			yield return new WaitForSeconds(2.5f);
		}

        protected override IEnumerator IntroSequence()
		{
			bubbleLauncher.introIsPlaying = true;

			// The board starts at the bottom edge of the screen and scrolls up by the first
			// segment's height.
			float bottomOfScreen = Camera.main.ScreenToWorldPoint(Vector3.zero).y;

			Vector3 newPos = board.bubbleContainer.position;
			newPos.y = bottomOfScreen;
			board.bubbleContainer.position = newPos;

			float scrollAmount = board.GetScrollAmount(firstSegmentRowCount, true);
			Vector3 targetPosition = board.bubbleContainer.position + (Vector3.up * scrollAmount);
			Vector3 direction = (targetPosition - board.bubbleContainer.position).normalized;

			// Ignore the colliders while we animate so we don't accidentally move bubbles wrong
			IBubble[] bubbles = board.cells;
			// Colliders stay off during the scroll so moving bubbles do not collide.
			for (int i = 0; i < bubbles.Length; ++i)
			{
				if (bubbles[i] != null)
				{
					bubbles[i].collider2d.enabled = false;
				}
			}

			// Scroll the bubbles up to their position
			float scrollSpeed = scrollSpeed1;

			// m_isRunning keeps a second overlapping intro from also driving the scroll. That
			// caller skips straight to the steps after it.
			if (!m_isRunning)
			{
				m_isRunning = true;
				while (this.gameObject != null)
				{
					yield return null;

					// Each tap steps the speed 10, 20, 40, 80 and then stays at 80.
					if (Input.GetMouseButtonDown(0))
					{
						if (scrollSpeed == scrollSpeed1)
						{
							scrollSpeed = scrollSpeed2;
						}
						else if (scrollSpeed == scrollSpeed2)
						{
							scrollSpeed = scrollSpeed3;
						}
						else
						{
							scrollSpeed = scrollSpeed4;
						}
					}

					// What is the distance from the target position?
					float distanceFromTarget = (targetPosition - board.bubbleContainer.position).magnitude;

					// Calculate scroll
					Vector3 moveDelta = direction * scrollSpeed * Time.deltaTime;

					// It never moved or it has reached its destination. Stop.
					if (moveDelta.magnitude <= Single.Epsilon)
					{
						break;
					}

					// If we're going to go too far ahead, stop at the target position
					if (moveDelta.magnitude >= distanceFromTarget)
					{
						moveDelta = Vector3.ClampMagnitude(moveDelta, distanceFromTarget);
						board.bubbleContainer.position += moveDelta;
						break;
					}

					board.bubbleContainer.position += moveDelta;
				}
				m_isRunning = false;
			}

			// Re-enable their colliders when we're done animating
			for (int i = 0; i < bubbles.Length; ++i)
			{
				if (bubbles[i] != null)
				{
					bubbles[i].collider2d.enabled = true;
				}
			}

			wordBoard.popup.isOn = true;
			while (wordBoard.popup.isTransitioningIn)
			{
				yield return null;
			}

			bubbleLauncherAnimator.isOn = true;
			while (bubbleLauncherAnimator.isTransitioningIn)
			{
				yield return null;
			}

			yield return new WaitForSeconds(1.0f);


			wordBoard.RevealPuzzle();

			while (wordBoard.isDoingInitialiReveal)
			{
				yield return null;
			}

			if (goalBanner && ShowGoalPopup)
			{
				goalBanner.Play();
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

			readyGoBanner.Play();
			while (readyGoBanner.isPlaying)
			{
				yield return null;
			}

			// Remove the other segments from the board
			RemoveOtherSegmentsFromBoard();

			// Kick off any boosters with the Gameboard Intro flag set to true in the Levelsettings
			m_boosterActivating = true;
			if (ActivateIntroBoosterEvent != null)
			{
				ActivateIntroBoosterEvent();
			}
			// Waits until a booster handler calls SetBoosterActivating(false). If nothing clears
			// the flag, the intro never ends.
			while (m_boosterActivating)
			{
				yield return null;
			}

			// Enable controls again
			bubbleLauncher.introIsPlaying = false;
		}

		public void SolveThePuzzle(SolveThePuzzleKeyboard keyboard, bool hideClose = false)
		{
			isSolvingThePuzzle = true;
			inputEnabled = false;
			PlayContinueAttemptsAnimations();
			keyboard.HideCancelButton(hideClose);

			m_solveThePuzzle.Intro(keyboard);
			// Handlers are attached after Intro runs. Cancel and Complete each detach both of
			// them, and StartOutro detaches only itself.
			m_solveThePuzzle.CompleteEvent += OnSolveThePuzzleCompleteEvent;
			m_solveThePuzzle.StartOutroEvent += OnSolveThePuzzleStartOutroEvent;
			m_solveThePuzzle.CancelEvent += OnSolveThePuzzleCancelEvent;

			wordBoard.SetKeyboardOn(true);
		}


		private void OnSolveThePuzzleStartOutroEvent()
		{
			m_solveThePuzzle.StartOutroEvent -= OnSolveThePuzzleStartOutroEvent;
			wordBoard.SetKeyboardOn(false);

			if (SolveThePuzzleStartOutroEvent!= null)
			{
				SolveThePuzzleStartOutroEvent();
			}
		}

		private void OnSolveThePuzzleCancelEvent()
		{
			m_solveThePuzzle.CompleteEvent -= OnSolveThePuzzleCompleteEvent;
			m_solveThePuzzle.CancelEvent -= OnSolveThePuzzleCancelEvent;

			isSolvingThePuzzle = false;

			if (SolveThePuzzleCompleteEvent != null)
			{
				SolveThePuzzleCompleteEvent(false);
			}
		}

		private void OnSolveThePuzzleCompleteEvent(bool correctGuess)
		{
			m_solveThePuzzle.CompleteEvent -= OnSolveThePuzzleCompleteEvent;
			m_solveThePuzzle.CancelEvent -= OnSolveThePuzzleCancelEvent;

			//Play Vanna Animation
			if (correctGuess)
            {
				vannaShooter.PlayWinAnimation();
				currentBuddy.PlayCelebrateAnimation();
				if (winSfx) AudioManager.instance.PlaySoundEffect(winSfx);
			}
			else
            {
				vannaShooter.PlayLoseAnimation();
			}


			isSolvingThePuzzle = false;

			if (SolveThePuzzleCompleteEvent != null)
			{
				SolveThePuzzleCompleteEvent(correctGuess);
			}
		}

		public void SetBoosterActivating(bool isOn)
		{
			m_boosterActivating = isOn;
		}

		public void SignalStartGuessALetter(LetterType letterType, int letterCount)
		{
			if (StartGuessALetterEvent != null)
			{
				StartGuessALetterEvent(letterType, letterCount);
			}

			lettersToGuess = letterCount;
		}

		public void StartGuessALetter(GuessALetterKeyboard keyboard, LetterType letterType)
		{
			m_guessALetter.Intro(keyboard, letterType, lettersToGuess);
			m_guessALetter.LetterGuessedEvent += OnLetterGuessedEvent;

			wordBoard.SetKeyboardOn(true);
		}

		private void OnLetterGuessedEvent(char letterGuessed)
		{
			RevealLetter(letterGuessed, false);
			lettersToGuess -= 1;
			// Each guess briefly unpauses the game for 0.1 seconds so the reveal can animate, then
			// pauses again.
			StartCoroutine(UnpauseForMoment());


			// The keyboard is closed and the outside listeners notified only after the last
			// allowed guess.
			if(lettersToGuess <= 0)
			{
				wordBoard.SetKeyboardOn(false);
				m_guessALetter.LetterGuessedEvent -= OnLetterGuessedEvent;

				if (LetterGuessedEvent != null)
				{
					LetterGuessedEvent(letterGuessed);
				}
			}
		}

		private IEnumerator UnpauseForMoment()
		{
			paused = false;

			yield return new WaitForSeconds(.1f);

			paused = true;
		}

		#region Vanna

		private void PlayContinueAttemptsAnimations()
		{
			vannaShooter.PlayIdleAnimation();
			currentBuddy.PlayExcitedAnimation();
		}

		public override bool IsCloseToLosing()
		{
			// Five or fewer queued bubbles counts as close to losing. This drives the worried
			// animation in Update.
			return bubbleQueue.bubbleCount <= 5;
		}
		#endregion // Vanna

		#region Solve Puzzle, Guess a Letter

		public void RevealLetter(char letter, bool guessALetter = false)
		{
			wordBoard.MatchUpLetter(letter);

			// A letter not in the answer plays the buzzer for guess-a-letter or the normal
			// bad-letter sound otherwise. The board still tries to match it.
			if (!wordBoard.answerPhrase.Contains(letter.ToString()))
			{
				if (guessALetter)
				{
					if (badLetterSfxBuzzer)
					{
						AudioManager.instance.PlaySoundEffect(badLetterSfxBuzzer);
					}
				}
				else
				{
					if (badLetterSfx)
					{
						AudioManager.instance.PlaySoundEffect(badLetterSfx);
					}
				}

				vannaShooter.PlayBadLetterAnimation();
			}

			IBubble[] bubbles = board.cells;
			foreach (IBubble bubble in bubbles)
			{
				LetterBubble letterBubble = bubble as LetterBubble;
				if (letterBubble != null && letterBubble.letter == letter)
				{
					// Is it the right one?
					if (!letterBubble.wrongLetter)
					{
						correctLettersCollected++;
					}

					// Update the new type on the board
					ReplaceLetterBubbleWithNormalBubble(letterBubble);
				}
			}

			// Also reveal on future segments
			for (int i = currentSegmentIndex + 1; i < segmentCount; ++i)
			{
				// Get the segment
				List<IBubble> nextSegment = segments[i];

				// Remove all the letter bubbles
				List<IBubble> bubblesToRemove = new List<IBubble>();
				List<IBubble> bubblesToAdd = new List<IBubble>();

				foreach (IBubble bubble in nextSegment)
				{
					LetterBubble letterBubble = bubble as LetterBubble;
					if (letterBubble != null && letterBubble.letter == letter)
					{
						GameObject prefab = bubbleDatabase.GetBubblePrefab((int)BubbleTypes.NORMAL);
						GameObject bubbleGO = PoolManager.GetInstance(prefab);
						IBubble replacementBubble = bubbleGO.GetComponent<IBubble>();
						replacementBubble.board = board;
						replacementBubble.bubbleType = (int)BubbleTypes.NORMAL;
						replacementBubble.Load(letterBubble.GetSaveData());
						replacementBubble.gameObject.SetActive(false);
						bubblesToRemove.Add(letterBubble);
						bubblesToAdd.Add(replacementBubble);
					}
				}

				// Removal and adding happen after the scan because the segment list cannot change
				// while it is being enumerated.
				foreach (IBubble bubble in bubblesToRemove)
				{
					nextSegment.Remove(bubble);
					PoolManager.PoolObject(bubble.gameObject);
				}

				foreach (IBubble bubble in bubblesToAdd)
				{
					nextSegment.Add(bubble);
				}
			}

			if (LetterRevealEvent != null)
			{
				LetterRevealEvent(letter);
			}

			// If the reveal finishes the segment, input is locked and the turn ends at once so the
			// segment sequence can start.
			if (IsSegmentClear())
			{
				inputEnabled = false;
				EndTurn();
			}

			didMakeAMove = true;
		}

		private IBubble ReplaceLetterBubbleWithNormalBubble(IBubble existingBubble, int specialType = 1, bool playSuperPopEffect = false)
		{
			// Replace it on the board
			GameObject prefab = bubbleDatabase.GetBubblePrefab(specialType);
			GameObject bubbleGO = PoolManager.GetInstance(prefab);
			IBubble newBubble = bubbleGO.GetComponent<IBubble>();
			newBubble.board = board;
			// The new bubble takes its position and data from the old bubble's save data before
			// any cell change, so col and row are valid below.
			newBubble.Load(existingBubble.GetSaveData());
			newBubble.bubbleType = specialType;

			if (playSuperPopEffect)
			{
				// Play particle effect
				GameObject particleGO = PoolManager.GetInstance(m_onBoardSuperSwapEffectPrefab.gameObject);
				particleGO.transform.SetParent(newBubble.bubbleArt.transform, false);
				particleGO.transform.position = new Vector3(existingBubble.bubbleArt.gameObject.transform.position.x, existingBubble.bubbleArt.gameObject.transform.position.y, existingBubble.bubbleArt.gameObject.transform.position.z);
				particleGO.transform.localRotation = Quaternion.identity;
				particleGO.transform.localScale = Vector3.one;

				ParticleEffectPoolable pep = particleGO.GetComponentInChildren<ParticleEffectPoolable>();
				float waitTime = 1.2f;
				if (pep != null)
				{
					pep.Play();
					waitTime = pep.particleSystem.main.duration;
				}

				StartCoroutine(DoReplaceLetterBubbleWithNormalBubbleEffect(existingBubble, newBubble, waitTime, particleGO));
			}
			else
			{
				// Replace the cell
				board.RemoveCell(existingBubble.col, existingBubble.row, existingBubble.layer);
				PoolManager.PoolObject(existingBubble.gameObject);
				// The old bubble is removed before the new one is set, since both use the same
				// column, row and layer.
				board.SetCell(newBubble.col, newBubble.row, newBubble, newBubble.layer);
			}





			return newBubble;
		}

		private IEnumerator DoReplaceLetterBubbleWithNormalBubbleEffect(IBubble existingBubble, IBubble newBubble, float waitTime, GameObject newSpawn)
		{
			yield return new WaitForSeconds(0.1f);

			// Replace the cell
			board.RemoveCell(existingBubble.col, existingBubble.row, existingBubble.layer);
			PoolManager.PoolObject(existingBubble.gameObject);

			yield return new WaitForSeconds(0.1f);
			board.SetCell(newBubble.col, newBubble.row, newBubble, newBubble.layer);

			yield return new WaitForSeconds(waitTime);

			// re-pool the particle effect
			PoolManager.PoolObject(newSpawn);
		}



		#endregion // Solve Puzzle, Guess a Letter

		public override void Pause()
		{
			base.Pause();
			// A tiny time scale is used instead of zero, so time still moves very slowly while
			// paused. OnDestroy and Resume restore 1.
			Time.timeScale = 0.0001f;
		}

		public override void Resume()
		{
			base.Resume();
			Time.timeScale = 1.0f;
		}

		public override bool IsGameWon()
		{
			if (isWinCheatActivated)
			{
				return true;
			}

			return base.IsGameWon();
		}

		public int GenerateSuperWheelTargetWedge()
		{
			return wheelRandomizer.GetTargetWedge(false);
		}

		public int GenerateIapWheelTargetWedge()
		{
			return wheelRandomizer.GetTargetWedge(true);
		}

		private bool isWinCheatActivated = false;

		public void GiveBubbleCheat(int bubbleId)
		{
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Time.timeScale = 1.0f;
		}

		private LevelData SetupRandomLetters(LevelData zallavanLevelData)
		{
			Dictionary<int, List<RandomLetterInfo>> randomLetterInfoBuckets = new Dictionary<int, List<RandomLetterInfo>>();
			List<int> randomLetterInfoBucketCounts = new List<int>();

			// See if there's any random letter bubbles to setup
			if ((zallavanLevelData.randomLetterBubbles) != null && (zallavanLevelData.randomLetterBubbles.Length > 0))
			{
				// Loop through the list of random letter bubbles and create a list of letters for each
				for (int i = 0; i < zallavanLevelData.randomLetterBubbles.Length; i++)
				{
					if ((zallavanLevelData.randomLetterBubbles[i].LetterList != null) && (zallavanLevelData.randomLetterBubbles[i].LetterList.Count > 0))
					{
						List<RandomLetterInfo> randomLetters = new List<RandomLetterInfo>();

						// Select out the good ones
						for (int j = 0; j < zallavanLevelData.randomLetterBubbles[i].LetterList.Count; j++)
						{
							if (!string.IsNullOrEmpty(zallavanLevelData.randomLetterBubbles[i].LetterList[j].LetterValueString))
							{
								// "?" looks bad, and is only used for RandomLetter
								if (zallavanLevelData.randomLetterBubbles[i].LetterList[j].LetterValueString != "?")
								{
									// We cloned the RandomLetterInfo because it was being passed by reference,
									// when we inserted the raw instance into the list we'd see what would look
									// like duplicates. Probably a datastructures thing, but now we create clones
									// with the same values.
									randomLetters.Add(RandomLetterInfo.GetClone(zallavanLevelData.randomLetterBubbles[i].LetterList[j]));
								}
							}
						}

						// Randomize 'em
						Utils.MiscUtils.ShuffleList(randomLetters);

						// Put that bucket of letters in the master dictionary of letter buckets
						randomLetterInfoBuckets.Add(i, randomLetters);
					}

					// Create a counter to keep track of the current active letter index
					randomLetterInfoBucketCounts.Add(-1);
				}

				// Next, find all the RandomLetterBubbles in the level, and replace their stats with good ones from the pool
				// that we setup above
				if ((randomLetterInfoBuckets.Count > 0) && (zallavanLevelData.bubbles != null) && (zallavanLevelData.bubbles.Count > 0))
				{
					// Look at all the bubbles coming in with the level data
					for (int i = 0; i < zallavanLevelData.bubbles.Count; i++)
					{
						// See if it's a random letter bubble
						if (zallavanLevelData.bubbles[i].bubbleType == RANDOM_LETTER_BUBBLE)
						{
							// We need to pull in the data for the bubble, which is saved as a dictionary
							Dictionary<string, object> randomLetterBubbleData = zallavanLevelData.bubbles[i].bubbleData;

							// The RandomLetterBubbles have keys for which bucket of letters they should have
							if (randomLetterBubbleData.ContainsKey("zallavan_randomletterindex"))
							{
								// Run down the item index in that letter bucket
								int itemIndex = Convert.ToInt32(randomLetterBubbleData["zallavan_randomletterindex"]);

								// Go to the next entry in that bucket
								randomLetterInfoBucketCounts[itemIndex] = randomLetterInfoBucketCounts[itemIndex] + 1;

								// Get values from the next entry in that bucket
								int newLetterBubbleId = randomLetterInfoBuckets[itemIndex][randomLetterInfoBucketCounts[itemIndex]].LetterBubbleId;

								// Check to see if it's part of the phrase they're trying to solve
								bool isNewLetterBubbleIdAWrongLetter = (IsPartOfAnswer(zallavanLevelData, RandomLetterInfo.GetStringFromLetterBubbleId(newLetterBubbleId)) == false);

								// Save that new info as the bubble data
								if (randomLetterBubbleData.ContainsKey("zallavan_Letter"))
								{
									// The chosen letter is written back into the level data before
									// base.Load runs, so the bubble is built with the picked
									// letter and its wrong-letter flag.
									randomLetterBubbleData["zallavan_Letter"] = newLetterBubbleId;
								}

								// Save the wrong letter status
								if (randomLetterBubbleData.ContainsKey("zallavan_wrongLetter"))
								{
									randomLetterBubbleData["zallavan_wrongLetter"] = isNewLetterBubbleIdAWrongLetter;
								}

								zallavanLevelData.bubbles[i].bubbleData = randomLetterBubbleData;
							}
						}
					}
				}
			}

			return zallavanLevelData;
		}

		private bool IsPartOfAnswer(LevelData zallavanLevelData, string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}

			bool isPartOfAnswer = zallavanLevelData.levelSettings.gameBoard.answer.Contains(value);

			return (isPartOfAnswer);
		}

		public void ReplaceWrongBubbles(float delay)
		{
			SpellCheckBoosterActive = true;

			StartCoroutine(DoReplaceWrongBubbles(delay));
		}


		private IEnumerator DoReplaceWrongBubbles(float delay)
		{
			yield return new WaitForSeconds(delay);

			List<IBubble> bubblesThatCanBeReplaced = new List<IBubble>();

			// Only rows in the bottom maxRowsOnScreen rows are candidates. topRow is clamped at 0
			// when the board is shorter than the screen.
			int bottomRow = board.rowCount;
			int topRow = board.rowCount - board.maxRowsOnScreen;

			if (topRow < 0)
			{
				topRow = 0;
			}

			// This list contains IDs of valid bubbles to replace, but they MUST
			// contain numbers that are the same as their array indices.
			// Eg, 0 must be the deathbubble, 1 must be the normalbubble, etc, because this function doesn't have access
			// to the bubble database to validate them.
			//
			List<int> legalSwapBubbleIds = new List<int>() { 1, 6, 8, 1002, 12, 16 };

			// Get list of bubbles to replace
			for (int i = 0; i < board.cells.Length; i++)
			{
				// Don't replace LetterBubbles, RainbowBubbles, or Plus bubbles
				if (board.cells[i] != null && (board.cells[i].row >= topRow) && ( board.cells[i].row <= bottomRow))
				{
				  for (int j = 0; j < legalSwapBubbleIds.Count; j++)
					{
						if (board.cells[i].bubbleType == legalSwapBubbleIds[j])
						{
							bubblesThatCanBeReplaced.Add(board.cells[i]);
								// Setting j past the end stops the inner loop, so each cell is
								// added at most once.
								j = legalSwapBubbleIds.Count + 1;
						}
					}
				}
			}

			int numberToReplace = GameConstants.ints["ONBOARDSUPER_BUBBLESTOREPLACE"];

			// At least one bubble is always attempted, even if the constant is zero or negative.
			if (numberToReplace < 1)
			{
				numberToReplace = 1;
			}

			int bubbleTypeToReplaceTo = GameConstants.ints["ONBOARDSUPER_BUBBLEID_TOREPLACEWITH"];

			if (bubblesThatCanBeReplaced.Count > 0)
			{
				if (bubblesThatCanBeReplaced.Count < numberToReplace)
				{
					LogIt.Warn(this, "On board Super Booster - Was trying to replace more legal bubbles than we found.");
					// The count is capped to the candidates found, so the loop below never draws
					// from an empty list.
					numberToReplace = bubblesThatCanBeReplaced.Count;
				}

				do
				{
					int i = UnityEngine.Random.Range(0, bubblesThatCanBeReplaced.Count);

					// The same replace helper is used with a configured type and the effect on, so
					// the swap is delayed by the effect coroutine.
					ReplaceLetterBubbleWithNormalBubble(bubblesThatCanBeReplaced[i], bubbleTypeToReplaceTo, true);

					bubblesThatCanBeReplaced.RemoveAt(i);
					numberToReplace--;

					if (bubblesThatCanBeReplaced.Count == 0)
					{
						// Forces the loop to exit once every candidate has been replaced.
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
