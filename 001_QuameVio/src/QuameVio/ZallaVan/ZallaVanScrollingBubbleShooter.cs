using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Utils;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan {

	/// <summary>
	/// A scrolling bubblehsooter with puzzle word rendered above the board
	/// </summary>
	public class ZallaVanScrollingBubbleShooter : PlaymakerBubbleShooter,IZallaVanBubbleShooter {

		public QuameVio.BubbleShooter.BubbleShooter bubbleShooter { get { return this; } }

		#region EVENTS
		//fired when segment is finished loading
		public event Action SegmentLoadedEvent;

        //fired when the combo number has changed
		public event Action<int> ComboChangeEvent;
        //fired when a letter has been purchased from the turn wheel
		public event Action<char> LetterRevealEvent;

        //fired when the user completes or gives up solving the Solve The Puzzle booster activated
		public event Action<bool> SolveThePuzzleCompleteEvent;
		public event Action SolveThePuzzleStartOutroEvent;

        //fired when the Guess a Letter booster returns a letter the user has guessed
		public event Action<LetterType, int> StartGuessALetterEvent;
        //fired when a letter has been guessed from the kayboard
		public event Action<char> LetterGuessedEvent;

		//fired when the board has finished loading the initial bubble pattern
		public event Action ActivateIntroBoosterEvent;
		#endregion


		#region CONSTANTS
		private const float scrollSpeed1  = 10.0f;
		private const float scrollSpeed2  = 20.0f;
		private const float scrollSpeed3  = 40.0f;
		private const float scrollSpeed4  = 80.0f;
		#endregion

		#region EDITOR

		[SerializeField]
		[Tooltip("Pure fudge."+
				 "This score number is how much we should reduce the score by when a player pops or drops a bad letter at the end of their turn.")]
		private int badLetterScoreDeduction = -500; //reduction score

		[SerializeField]
		AudioClip winSfx;
		[SerializeField]
		AudioClip loseSfx;
		
		[SerializeField]
		AudioClip badLetterSfx; //played when bad letters are popped or dropped
		[SerializeField]
		AudioClip badLetterSfxBuzzer;

        [SerializeField]
        AudioClip clappingSfx;

        [SerializeField]
        List<AudioClip> VannaWinVos;

        [SerializeField]
        WordBoard wordBoardPrefab; //prefab of DrawAttention Word Board

		[SerializeField]
		GameObject bigGoodScoreTextEffectPrefab; //something to house particle effects
		[SerializeField]
		GameObject bigBadScoreTextEffectPrefab; //something to house particle effects

		[SerializeField]
		AnimatorOneShotAnimation goalBannerPrefab; //dispalyed before the level begins
		[SerializeField]
		AnimatorOneShotAnimation readyGoBannerPrefab; //displayed before the level begins
		[SerializeField]
		AnimatorOneShotAnimation lowBubblesWarningBannerPrefab; //displayed to user when they start running out of bubbles in the queue

		[SerializeField]
        Animator fireworksAnimationPrefab; //animates when the user wins a level

		[SerializeField]
        BoosterManager m_boosterManager; //manages booster earning and activation
		public BoosterManager boosterManager {  get { return m_boosterManager; } }

		[SerializeField]
        LetterSequenceController m_letterSequenceController; //manages the letters that are displayed inside the bubble queue
		public LetterSequenceController letterSequenceController { get { return m_letterSequenceController; } }

		[SerializeField]
		ParticleEffectPoolable m_onBoardSuperSwapEffectPrefab;

        [SerializeField]
        SolveThePuzzle m_solveThePuzzlePrefab;
        SolveThePuzzle m_solveThePuzzle;

        [SerializeField]
        GuessALetter m_guessALetterPrefab;
        GuessALetter m_guessALetter;

		[SerializeField]
		FakeBubbleLauncherFTUE m_fakeLauncherPrefab; //a launcher used only for the first two levels
		public FakeBubbleLauncherFTUE fakeLauncherPrefab {
			get { return m_fakeLauncherPrefab; }
		}

		public FakeBubbleLauncherFTUE launcherFake { get; set; }

		[SerializeField]
		WheelRandomizer m_wheelRandomizer; //used to select a random wheel
		public WheelRandomizer wheelRandomizer {
			get { return m_wheelRandomizer; }
		}

        #endregion


        #region MEMBERS

        //controlling the board layout
        public WordBoard wordBoard { get; private set; } //stores the reveal text

		//these may seem like crappy depreceation properties, but the game events call to these members
		//a lot of the game logic appends onto existing events, and expects to trap these events before continuing where needed
		//particularly the tutorial.
		bool m_showGoalPopup = false;
		public bool ShowGoalPopup {
			get{ return m_showGoalPopup; }
			set{ m_showGoalPopup = value; }
		}

		bool m_superFillEffectActive = true;
		public bool SuperFillEffectActive {
			get{ return m_superFillEffectActive; }
			set{ m_superFillEffectActive = value; }
		}

		bool m_wheelUnlocked = true;
		public bool isClearForWheel {
			get {
				// The wheel is only clear while nothing is animating, popping, dropping or
				// shooting, the queue is not empty, and the segment is not already won.
				return m_wheelUnlocked && !(letterSequenceController.isPlaying || wordBoard.isRevealingLetters
					|| areThereBubblesScheduledToPop || areBubblesPopping || areBubblesDropping
					|| m_segmentChanging || bubbleQueue.bubbleCount == 0
					|| bubbleLauncher.shootingLocked || bubbleLauncher.shooting || IsSegmentClear());
			}
			set { m_wheelUnlocked = value; }
		}

        //state
        public bool isDoingNextSegmentSequence { get; private set; }

		AnimatorPopup bubbleLauncherAnimator; //for swooping in the launcher
        public int lettersToGuess { get; set; } //when we use the getletter booster we need to know how many letters are left to guess
		

        //determining the win
        bool isLoadingComplete;
		private int totalCorrectLetters; //how many correct letters are in the puzzle
		private int correctLettersCollected; //how many correct letters have been collected

		public List<char> lettersPurchased {get;set;}

		public int goodLettersRemaining {
			get { return totalCorrectLetters - correctLettersCollected; }
		}
		
        //'close to losing' 
		[SerializeField]
        private int nearBottomRowLength = 5; //how many rows above the bottom row until game over

        //sand
		private const int RANDOM_LETTER_BUBBLE = 1009;
		private int m_firstTimeCeiling;

        //onboard booster
        bool m_segmentChanging;

        //banners
        int m_combo;
		public int combo {
			get { return m_combo; }
			set { 
				int oldCombo = m_combo;
				// The combo is kept between 0 and 5, and listeners are told only when the clamped
				// value actually changes.
				m_combo = Mathf.Clamp(value, 0,5);

				if (oldCombo != m_combo){
					if (ComboChangeEvent != null) {
						ComboChangeEvent(m_combo);
					}
				}
			}
		}

		AnimatorOneShotAnimation goalBanner; //displayed before a level begins to tell user how many correct letters there are
		AnimatorOneShotAnimation readyGoBanner; //let the user know when a round is about to begin
		AnimatorOneShotAnimation lowBubblesWarningBanner;
        Animator fireworksAnimation; //played when user wins

        VannaShooter vannaShooter; 
		BuddyAnimation currentBuddy; //the animation controller for the character who lives in the bottom section of the game

        bool m_boosterActivating;
        bool isSolvingThePuzzle;

		bool SpellCheckBoosterActive {
			get { return m_spellCheckBoosterActive; }
			set { m_spellCheckBoosterActive = value; }
		}
		bool m_spellCheckBoosterActive = false;

        int addedRows;
        int originalTotalCorrectLetters;
        int firstSegmentRowCount;
        const int rowCountIntervalBetweenSegments = 2;

        bool didPopBadLetter;
        bool didDropBadLetter;
        bool didPopGoodLetter;
        int? previousBubbleCount;

        int m_numSandBubblesPopped;
        int m_numBubblesPopped;

        bool m_isRunning;
        bool isWinCheatActivated;

		#endregion


		/// <summary>
		/// Used so we know ZallaVan is currently loaded
		/// </summary>
		public bool isIntroSpinDone { get; set; }

		 [ContextMenu ("Reset FTUE")]
        public void ResetFTUE() {

			SaveService.instance.playerData.hasShownSuperSwapPopup = false;
        }


        protected override void Initialize() {
			SpellCheckBoosterActive = false;
			base.Initialize();
			totalCorrectLetters = 0;
			correctLettersCollected = 0;

            wordBoard = GameObject.Instantiate(wordBoardPrefab);
			wheelRandomizer.wordBoard = wordBoard;
            readyGoBanner = GameObject.Instantiate(readyGoBannerPrefab);
            lowBubblesWarningBanner = GameObject.Instantiate(lowBubblesWarningBannerPrefab);
            fireworksAnimation = GameObject.Instantiate(fireworksAnimationPrefab);
            if (goalBannerPrefab)
                goalBanner = GameObject.Instantiate(goalBannerPrefab);

            m_guessALetter = GameObject.Instantiate(m_guessALetterPrefab);
            
            m_solveThePuzzle = GameObject.Instantiate(m_solveThePuzzlePrefab);

            bubbleLauncherAnimator = bubbleLauncher.GetComponentInChildren<AnimatorPopup>();
            vannaShooter = bubbleLauncher.GetComponent<VannaShooter>();
            currentBuddy = bubbleLauncher.GetComponent<BuddyLoader>().LoadBuddyAnimation();
			letterSequenceController.Init(this);

			lettersPurchased = new List<char>();
		}


		/// <summary>
		/// Intercept some events here
		/// </summary>
		private void HandleBubbleSwapEvent() {

            currentBuddy.PlaySwapAnimation();

            //we need to update the aim line for the change of color in the combined bubble
            if (bubbleQueue.bubbleCount > 1) {
                (bubbleLauncher as ZallaVanBubbleLauncher).SetBubbleAimLineForBubble(bubbleQueue.bubbles[1].bubbleType);
            }
        }


        protected override void UnBind() {
			wordBoard.GoodLetterRevealEvent -= OnGoodLetterRevealedOnWordBoard;
			wordBoard.BadLetterEvent -= OnBadLetterOnWordBoard;
            bubbleQueue.BubbleSwapEvent -= HandleBubbleSwapEvent;
            TurnEndEvent -= OnTurnEnd;
			base.UnBind();
		}

		/// <summary>
		/// Load the specified levelData.
		/// </summary>
		/// <param name="levelData">Level data.</param>
		public override void Load(ILevelData levelData) {

			if (levelData.bubbles == null) {
				LogIt.Error(this, "Why are we getting no bubbles with our level data?");
			}

			LevelData zallavanLevelData = levelData as LevelData;


			//37818: Scrambling letters in the same instances of the level.
			zallavanLevelData = SetupRandomLetters(zallavanLevelData);


			base.Load(zallavanLevelData);
			wordBoard.Init(zallavanLevelData.levelSettings.gameBoard.answer, zallavanLevelData.levelSettings.gameBoard.cluePrompt);

            boosterManager.Init(zallavanLevelData.levelSettings.gameBoard.superFillRate, zallavanLevelData.levelSettings.gameBoard.superDrainRate, this);
            
			m_solveThePuzzle.Load(wordBoard);
            m_guessALetter.Load(wordBoard);
		}

		private float[] MapWeights(WheelWedgeDatabase wheelWedgeDatabase) {

			float[] weights = new float[wheelWedgeDatabase.wedgeData.Length];
			for (int i = 0; i < wheelWedgeDatabase.wedgeData.Length; i++) {
				weights[i] = wheelWedgeDatabase.wedgeData[i].weightIndex;
			}
			return weights;
		}


		/// <summary>Hide the representation of the ceiling artwork three or more turns into the game.</summary>
		protected override void UpdateCeilingPosition() {

			base.UpdateCeilingPosition();

			// The ceiling artwork stays visible for the first two updates and is hidden on every
			// update after that.
			if (m_firstTimeCeiling < 2) {
				CeilingArtworkVisible(true);
				m_firstTimeCeiling++;
			}
			else {
				CeilingArtworkVisible(false);
			}
		}


        private void CeilingArtworkVisible(bool visible) {
            MeshRenderer[] arr = board.ceiling.gameObject.GetComponentsInChildren<MeshRenderer>();
            if (arr.Length > 0) {
                for (int i = 0; i < arr.Length; i++) {
                    arr[i].enabled = visible;
                }
            }
            else{
                LogIt.Error(this, "Ceiling artwork has changed.  This needs fixing.");
            }
        }


		/// <summary>
		/// Intercept some events here
		/// </summary>
		void OnIntroEnded() {
			IntroEvent -= OnIntroEnded;

		}


		/// <summary>
		/// Reset score for each new segment
		/// </summary>
		protected override void OnBubbleAddedOnBoard(IBubble bubble) {
			
			base.OnBubbleAddedOnBoard(bubble);

            bubble.LockEvent += OnBubbleScheduledToPop;
            bubble.UnlockEvent += OnRemoveBubbleScheduledToPop;


            LetterBubble letterBubble = bubble as LetterBubble;
			
			// The segment total comes only from good letter bubbles as they are added, so bubbles
			// placed later raise the goal.
			if (letterBubble != null && !letterBubble.wrongLetter)  {
				totalCorrectLetters++;
			}
		}

		protected override void OnBubbleRemovedOnBoard(IBubble bubble) {

			base.OnBubbleRemovedOnBoard(bubble);

            //it's possible that a scheduled to pop bubble will be removed for the 2nd time
            bubble.LockEvent -= OnBubbleScheduledToPop;
			bubble.UnlockEvent -= OnRemoveBubbleScheduledToPop;
		}

		protected override void OnBubblePopped(IBubble bubble) {

			base.OnBubblePopped(bubble);
            m_numBubblesPopped += 1;
			LetterBubble letterBubble = bubble as LetterBubble;

			if (letterBubble != null)  {
				MissionManager.Instance.ReportLetterCollected(letterBubble.letter);

				// Popped and dropped good letters both count toward collection. A bad letter
				// popped after the segment is already clear is not flagged as a bad pop.
				if (!letterBubble.wrongLetter) {
					correctLettersCollected++;
					UserLevelStats.correctLettersComplete++;
					didPopGoodLetter = true;
				}else if(!IsSegmentClear()){
					didPopBadLetter = true;
				}
			}

            CoverBubble coverBubble = bubble as CoverBubble;
            if (coverBubble != null) {
                m_numSandBubblesPopped += 1;
            }

			PlusBubble plusBubble = bubble as PlusBubble;
			if (plusBubble) {
				UserLevelStats.plusBubblesPopped += 1;
			}

			ColoredBubbleBase coloredBubble = bubble as ColoredBubbleBase;
			if (coloredBubble != null) {
				MissionManager.Instance.ReportBubblePopped(bubble.bubbleColorMask);
				if(SuperFillEffectActive){
					boosterManager.GainSuperFill(bubble.gameObject.transform.position);
				}
			}
		}

		protected override void OnBubblePopEnded(IBubble bubble) {

			base.OnBubblePopEnded(bubble);

			LetterBubble letterBubble = bubble as LetterBubble;

			if (letterBubble != null) {

				if (letterBubble.wrongLetter) {  //when shooting the bad letter, award points
					DeductBadLetterPoints(letterBubble);

				} else {
					AwardGoodLetterPoints(letterBubble);

				}
				wordBoard.MatchUpLetter((char)letterBubble.letter);
			}
		}

		private void OnBadLetterOnWordBoard(char letter) {
            
        }

		private void OnGoodLetterRevealedOnWordBoard(char letter) {

			vannaShooter.PlayGoodLetterAnimation();
		}

		private void AwardGoodLetterPoints(LetterBubble letterBubble) {

			int awardedScore = letterBubble.popScore;

			score += awardedScore;

			this.SpawnScoreAtPosition(awardedScore, letterBubble, false, bigGoodScoreTextEffectPrefab);
		}

		/// <summary>
		/// During the next-segment sweep, bad letters are still on the board and get popped by the
		/// sweep. Those pops are scored as good letters so that clearing a segment never costs
		/// points.
		/// </summary>
		private void DeductBadLetterPoints(LetterBubble letterBubble) {
            if(isDoingNextSegmentSequence){
                AwardGoodLetterPoints(letterBubble);
                return;
            }
            UserLevelStats.incorrectLettersPopped += 1;
            //hack - missing GameConstants entry should default to disabled
            if (GameConstants.ints["BAD_LETTER_PENALTY"] != 0) {
                //score penalty
                this.score += this.badLetterScoreDeduction;
                this.SpawnScoreAtPosition(this.badLetterScoreDeduction, letterBubble, false, bigBadScoreTextEffectPrefab);
            }

		}


		protected override void OnBubbleDropped(IBubble bubble) {

			base.OnBubbleDropped(bubble);

			LetterBubble letterBubble = bubble as LetterBubble;

			if (letterBubble != null) {
				MissionManager.Instance.ReportLetterCollected(letterBubble.letter);

				if (!letterBubble.wrongLetter) {
					correctLettersCollected++;
					UserLevelStats.correctLettersComplete++;
					didPopGoodLetter = true;
				}else {
					didDropBadLetter = true;
				}
            }

			ColoredBubbleBase coloredBubble = bubble as ColoredBubbleBase;
			if (coloredBubble != null) {
				MissionManager.Instance.ReportBubbleDropped(bubble.bubbleColorMask);
				if(SuperFillEffectActive){
					boosterManager.GainSuperFill(bubble.gameObject.transform.position);
				}
			}
		}

		protected override void OnBubbleDropEnded(IBubble bubble) {

			base.OnBubbleDropEnded(bubble);
			
			// Drop points are only paid out when the base class allows it. Bad letters that drop
			// never cost points, but they are still matched on the word board.
			if (WillAwardScoreOnBubbleDrop()) {

				LetterBubble letterBubble = bubble as LetterBubble;

				if (letterBubble != null) {

					if (!letterBubble.wrongLetter) {	//cursed fudge - only cash in points on good letters
                        AwardGoodLetterPoints(letterBubble);
					}
					wordBoard.MatchUpLetter((char)letterBubble.letter);
				}
			}
		}

		private void OnLandedBubbleForcePopEnded(IBubble landedBubble) {
			landedBubble.PopEndEvent -= OnLandedBubbleForcePopEnded;
			PoolManager.PoolObject(landedBubble.gameObject);
		}

		protected virtual void OnTurnEnd() {
			if (bubbleQueue.bubbleCount > 0) {
				(bubbleLauncher as ZallaVanBubbleLauncher).SetBubbleAimLineForBubble(bubbleQueue.activeBubble.bubbleType);
			}
		}


		protected override void OnBubbleThrown(IBubble thrownBubble) {

			vannaShooter.PlayThrowAnimation();

			base.OnBubbleThrown(thrownBubble);
		}

		/// <summary>
		/// Moves the launched bubble to a sorting layer above the board.
		/// </summary>
		/// <param name="launchedBubble">Launched bubble.</param>
		protected override void OnFireworkBubbleLaunched(IBubble launchedBubble) {

			base.OnFireworkBubbleLaunched(launchedBubble);

			//objects launched should draw above the bubbles and not show the sand texture
			Renderer[] renderers = launchedBubble.gameObject.GetComponentsInChildren<Renderer>();
			for (int i=0; i<renderers.Length; i++){
				renderers[i].sortingLayerName = "BubbleQueueMiddle";
			}

		}

		public override void StartTurn() {
			

			didPopBadLetter = false;
			didPopGoodLetter = false;
            didDropBadLetter = false;

            ZallaVanBubbleShooterExtentions.DisplayLowBubblesFTUE(this);

            // The warning shows only when the queue goes from 6 to 5, so it plays once rather than
            // on every turn at 5 or fewer. previousBubbleCount is null on the first turn, so the
            // banner cannot play then.
            if (bubbleQueue.bubbleCount == 5) {
                if ((previousBubbleCount!=null)&&(previousBubbleCount == 6)) {
                    lowBubblesWarningBanner.Play();
                }
            }
            previousBubbleCount = bubbleQueue.bubbleCount;
            base.StartTurn();

        }

		public override void EndTurn() {

            // The combo is counted before base.EndTurn runs, while the pop, drop and schedule
            // flags still describe this turn's shot.
            if (IsValidCombo() == true) {
                combo++;
            }
            else {
                combo = 0;
            }

            // The bad-letter reaction only plays when the turn popped a bad letter and no good
            // one. Bad letters that were only dropped do not set didPopBadLetter.
            if (!IsSegmentClear() && !didPopGoodLetter && didPopBadLetter){
                if(GameConstants.ints["BAD_LETTER_PENALTY"]!=0){
                    boosterManager.LoseSuperFill();
                }

                if (badLetterSfx) {
                    AudioManager.instance.PlaySoundEffect(badLetterSfx);
                }
                vannaShooter.PlayBadLetterAnimation();
            }

            // The per-turn pop counters must be cleared here, after IsValidCombo has read them.
            m_numSandBubblesPopped = 0;
            m_numBubblesPopped = 0;
            base.EndTurn();
            DropUnanchoredBubbles();
        }


        /// <summary>
        /// A combo needs something still being removed, more than one bubble popped, and not only
        /// sand. For example, 3 pops with 3 sand pops does not count, but 3 pops with 2 sand pops
        /// does. When the penalty is on, a bad letter pop also breaks the combo.
        /// </summary>
        private bool IsValidCombo() {
            bool isValid = false;

            //hack - missing GameConstants entry should default to off
            if (GameConstants.ints["BAD_LETTER_PENALTY"] != 0) {
                if (IsBubbleBeingRemoved() == true &&
                    OnlySandBubblesPopped() == false &&
                    m_numBubblesPopped > 1 &&
                    didPopBadLetter == false) {
                    isValid = true;
                }
            } else {
                if (IsBubbleBeingRemoved() == true &&
                    OnlySandBubblesPopped() == false &&
                    m_numBubblesPopped > 1) {
                    isValid = true;
                }
            }
            return isValid;
        }

        private bool IsBubbleBeingRemoved() {
            if (areBubblesDropping || areBubblesPopping || areThereBubblesScheduledToPop) {
                return true;
            }

            return false;
        }

        private bool OnlySandBubblesPopped() {
            if (m_numSandBubblesPopped > 0 && 
                m_numBubblesPopped == m_numSandBubblesPopped) {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Letter bubbles score 0 here because their points come from AwardGoodLetterPoints when
		/// the pop ends. For other bubbles, combo 0 or 1 still gives at least popScore. For
		/// example, popScore 10 at combo 3 gives 30.
		/// </summary>
		protected override int CalculateScore(IBubble bubble) {

			if (bubble as LetterBubble) {
				return 0;
			}

			int calculatedScore = Mathf.Max(bubble.popScore, bubble.popScore*combo);

			return calculatedScore;
		}

		public bool IsSegmentClear(){
			return totalCorrectLetters == correctLettersCollected;

		}


		/// <summary>
		/// Show next segment for ZALLAVAN. 
		/// </summary>
		protected IEnumerator NextSegmentSequence() {
			
            bubbleLauncher.shootingLocked = true;
			m_segmentChanging = true;


			//wait for any effects to complete
			while (letterSequenceController.isPlaying
                    || wordBoard.isRevealingLetters
					|| areBubblesDropping || areThereBubblesScheduledToPop || areBubblesPopping) {
				
				yield return null;
			}

			// Booster gain is cut to a tenth while the sweep pops many bubbles, and it is set back
			// to 1 after the sweep.
			boosterManager.fillMod = 0.1f;

			isDoingNextSegmentSequence = true;
			if (IsGameWon()) {
				vannaShooter.PlayWinAnimation();
				currentBuddy.PlayCelebrateAnimation();
				if(winSfx)
					AudioManager.instance.PlaySoundEffect(winSfx);
			}
			else {
				vannaShooter.PlaySegmentClearAnimation();
				currentBuddy.PlayExcitedAnimation();
			}
			UserLevelStats.segmentsComplete++;

			int step = 0;
			float interval = 0.1f;
			int lowestBubbleRow = board.lastOccupiedRow;
			int highestBubbleRow = board.firstOccupiedRow;

			if (lowestBubbleRow>=0){
				for (int r = lowestBubbleRow;r>=highestBubbleRow;r--)
				{
					for (int c = 0; c < board.colCount; c++) {

						IBubble bubble = board.GetCell(c, r, BubbleBoard.Layer.BUBBLE_GRID);
						// Cells with nothing in the main grid are checked in the fake grid as
						// well.
						if(bubble==null)bubble = board.GetCell(c, r, BubbleBoard.Layer.FAKE_BUBBLE_GRID);
						if (bubble != null && !bubble.isDropped && !bubble.isPopped && !bubble.isScheduledToPop) {
                                                        
							//Special case for letter bubbles - we want to pop any floating letters for valid letters, convert all to plus bubbles
							LetterBubble letterBubble = bubble as LetterBubble;
							if (letterBubble != null) {
								letterBubble.isSegmentCleared = true;
								bubble = ReplaceLetterBubbleWithNormalBubble(letterBubble, 1, false);
							}
							// Plus bubbles popped by the sweep must not give extra bubbles.
							if (bubble is PlusBubble){
								(bubble as PlusBubble).awardBubbleOnPop = false;
							}
							bubble.SchedulePop(step * interval);
						}

					}
					// step goes up once per row, even for empty rows, so the pop delay matches row
					// distance from the bottom.
					step++;
				}
			}

			while (areThereBubblesScheduledToPop || areBubblesPopping) {

				yield return null;

			}

			boosterManager.fillMod = 1.0f;

			m_segmentChanging =false;
			isDoingNextSegmentSequence = false;


			
			yield break;
		}


		/// <summary>
		/// The level stats count unique answer letters with spaces left out. For example, "A
		/// BANANA" gives 3: A, B and N.
		/// </summary>
		protected override IEnumerator WinSequence() {		
			
			List<char> uniqueLetters = new List<char>();   
			for (int i = 0; i < wordBoard.answerPhrase.Length; i++){
				if (!uniqueLetters.Contains(wordBoard.answerPhrase[i]) && (wordBoard.answerPhrase[i] != ' ')){
					uniqueLetters.Add(wordBoard.answerPhrase[i]);
				}
			}

			UserLevelStats.correctLettersTotal = uniqueLetters.Count;
			UserLevelStats.bubblesRemaining = bubbleLauncher.bubbleQueue.bubbleCount;
			UserLevelStats.bubblesUsed = turnCount;

			yield return StartCoroutine(NextSegmentSequence());
			yield return StartCoroutine(base.WinSequence());
			if (clappingSfx) {
				AudioManager.instance.PlaySoundEffect(clappingSfx);
			}
			fireworksAnimation.SetBool("On", true);
            yield return new WaitForSeconds(1f);
            if (VannaWinVos!=null && VannaWinVos.Count>0) {
                AudioManager.instance.PlaySoundEffect(VannaWinVos[UnityEngine.Random.Range(0, VannaWinVos.Count)]);
            }
			yield return new WaitForSecondsOrClick(.5f);
			
		}

		protected override IEnumerator LoseSequence() {
			
			while (wordBoard.isRevealingLetters || areBubblesDropping
					|| areThereBubblesScheduledToPop || areBubblesPopping) {
				
				yield return null;
			}
			if (loseSfx) {
				AudioManager.instance.PlaySoundEffect(loseSfx);
			}
			vannaShooter.PlayLoseAnimation();
			currentBuddy.PlayLoseAnimation();

            yield return StartCoroutine(base.LoseSequence());

			yield return new WaitForSeconds(2.5f);
		}

		/// <summary>
		/// Intro after a segment is complete
		/// </summary>
		protected IEnumerator NextSegmentIntroSequence() {

			yield break;		
		}

		//This is called each time a level is loaded
		protected override IEnumerator IntroSequence() {

			bubbleLauncher.introIsPlaying = true;

			// The bubble container starts at the bottom edge of the screen and scrolls up by the
			// board's scroll amount.
			float bottomOfScreen = Camera.main.ScreenToWorldPoint(Vector3.zero).y;
            Vector3 newPos = board.bubbleContainer.position;
            newPos.y = bottomOfScreen;
            
			board.bubbleContainer.position = newPos;
			
            float scrollAmount = board.GetScrollAmount((int)scrollSpeed1, true);
			Vector3 targetPosition = board.bubbleContainer.position + Vector3.up * scrollAmount;

			Vector3 direction = (targetPosition-board.bubbleContainer.position).normalized;


			//remove input on bubbles so they can't be collected or interfere with this camera movement
			IBubble[] bubbles = board.cells;
			for (int i = 0; i < bubbles.Length; i++) {
				if (bubbles[i] != null) {
					bubbles[i].collider2d.enabled = false;
				}
			}

			float scrollSpeed = scrollSpeed1;

			// m_isRunning keeps a second running intro from moving the container at the same time.
			// If it is already set, the scroll is skipped.
			if (!m_isRunning) {
				m_isRunning = true;

				while (gameObject != null) {
					yield return null; //wait a frame

					//The double click gets crappy - could increase the scale with each click but IMO slow is better 
					if (Input.GetMouseButtonDown(0)) {
						// Each tap steps the speed up through 10, 20, 40 and then 80, and it stays
						// at 80 after that.
						if (scrollSpeed == scrollSpeed1) {
							scrollSpeed = scrollSpeed2;
						} else if (scrollSpeed == scrollSpeed2) {
							scrollSpeed = scrollSpeed3;
						}
						else {
							scrollSpeed = scrollSpeed4;
						}
					}

					float distanceFromTarget = (targetPosition - board.bubbleContainer.position).magnitude;
					
					Vector3 moveDelta = direction * scrollSpeed*Time.deltaTime;

					// A near-zero step, for example with the time scale at 0.0001 while paused,
					// ends the scroll early instead of looping with no progress.
					if(moveDelta.magnitude <= float.Epsilon)
						break;

					// The last step is clamped to the remaining distance so the container stops
					// exactly on target.
					if(moveDelta.magnitude >= distanceFromTarget){
						moveDelta = Vector3.ClampMagnitude(moveDelta, distanceFromTarget);
						board.bubbleContainer.position += moveDelta;
						break;
					}
					board.bubbleContainer.position += moveDelta;

				}
				m_isRunning = false;
			}

			//reinstate input on bubbles so they have a clean slate at the start of a round
			for (int i = 0; i < bubbles.Length; i++) {
				if (bubbles[i] != null) {
					bubbles[i].collider2d.enabled = true;
				}
			}



			wordBoard.popup.isOn = true;

			while (wordBoard.popup.isTransitioningIn) {
				yield return null; //wait a frame
			}
			bubbleLauncherAnimator.isOn = true;

			while (bubbleLauncherAnimator.isTransitioningIn) {
				yield return null; //wait a frame
			}
	
			yield return new WaitForSeconds(1.0f);

			//Tell the letter manager to show the puzzle
			wordBoard.RevealPuzzle();

			while (wordBoard.isDoingInitialiReveal) {
				yield return null; //wait a frame
			}

			//show the show the goal banner popup
			//turn off the banner popup and start the turn
			if (goalBanner && ShowGoalPopup) {
				goalBanner.Play();

				bool dismissBanner = false;

				while (goalBanner.isPlaying) {
					if (!dismissBanner && Input.GetMouseButtonDown(0)) {
						dismissBanner = true;
						goalBanner.DispatchEndEvent();
					}
					yield return null; //wait a frame
				}
			}

	
			//show ready go banner
			readyGoBanner.Play();

			while (readyGoBanner.isPlaying) {
				yield return null; //wait a frame
			}

			
			m_boosterActivating = true;
			if (ActivateIntroBoosterEvent != null) {
				ActivateIntroBoosterEvent();
			}

			// Waits until a listener of ActivateIntroBoosterEvent calls
			// SetBoosterActivating(false). If nothing ever clears the flag, the intro does not
			// finish.
			while (m_boosterActivating) {
				yield return null; //wait a frame
			}

			bubbleLauncher.introIsPlaying = false;
			yield break;
		}


		public void SolveThePuzzle(SolveThePuzzleKeyboard keyboard, bool hideClose = false) {
            isSolvingThePuzzle = true;
			inputEnabled = false;

			PlayContinueAttemptsAnimations();
			keyboard.HideCancelButton(hideClose);

            m_solveThePuzzle.Intro(keyboard);
            m_solveThePuzzle.CompleteEvent += OnSolveThePuzzleCompleteEvent;
            m_solveThePuzzle.StartOutroEvent += OnSolveThePuzzleStartOutroEvent;
			m_solveThePuzzle.CancelEvent += OnSolveThePuzzleCancelEvent;
            
            wordBoard.SetKeyboardOn(true);
		}

		void OnSolveThePuzzleStartOutroEvent() {
			m_solveThePuzzle.StartOutroEvent -= OnSolveThePuzzleStartOutroEvent;

			wordBoard.SetKeyboardOn(false);

			if (SolveThePuzzleStartOutroEvent != null) {
				SolveThePuzzleStartOutroEvent();
			}
		}

		void OnSolveThePuzzleCancelEvent() {
			m_solveThePuzzle.CompleteEvent -= OnSolveThePuzzleCompleteEvent;
			m_solveThePuzzle.CancelEvent -= OnSolveThePuzzleCancelEvent;

            isSolvingThePuzzle = false;

			if (SolveThePuzzleCompleteEvent != null) {
				SolveThePuzzleCompleteEvent(false);
			}
		}

		void OnSolveThePuzzleCompleteEvent(bool correctGuess) {
			m_solveThePuzzle.CompleteEvent -= OnSolveThePuzzleCompleteEvent;
			m_solveThePuzzle.CancelEvent -= OnSolveThePuzzleCancelEvent;

            if (correctGuess) {
                vannaShooter.PlayWinAnimation();
                currentBuddy.PlayCelebrateAnimation();
				if(winSfx)
					AudioManager.instance.PlaySoundEffect(winSfx);
            }
            else {
                vannaShooter.PlayLoseAnimation();
            }

            isSolvingThePuzzle = false;

			if (SolveThePuzzleCompleteEvent != null) {
				SolveThePuzzleCompleteEvent(correctGuess);
			}
		}

		public void SetBoosterActivating(bool isOn) {
			m_boosterActivating = isOn;
		}

		public void SignalStartGuessALetter(LetterType letterType, int letterCount) {
			if (StartGuessALetterEvent != null) {
				StartGuessALetterEvent(letterType, letterCount);
			}

			lettersToGuess = letterCount;
		}

		public void StartGuessALetter(GuessALetterKeyboard keyboard, LetterType letterType) {

            m_guessALetter.Intro(keyboard, letterType, lettersToGuess);
            m_guessALetter.LetterGuessedEvent += OnLetterGuessedEvent;
            
            wordBoard.SetKeyboardOn(true);
		}

        /// <summary>
        /// Each guess reveals a letter and counts down. Input gets a short unpaused window so the
        /// reveal can play. The handler unsubscribes and the event fires only after the last guess.
        /// </summary>
        void OnLetterGuessedEvent(char letterGuessed) {

            RevealLetter(letterGuessed);
            lettersToGuess--;

			StartCoroutine(UnpauseForMoment());
            
            if (lettersToGuess <= 0) {

                wordBoard.SetKeyboardOn(false);
                m_guessALetter.LetterGuessedEvent -= OnLetterGuessedEvent;

                if (LetterGuessedEvent != null) {
                    LetterGuessedEvent(letterGuessed);
                }
            }
        }

		/// <summary>
		/// The game stays paused except for 0.1 s. This uses scaled time, so it runs slowly while
		/// the time scale is tiny.
		/// </summary>
		IEnumerator UnpauseForMoment() {
			
			paused = false;
			yield return new WaitForSeconds(0.1f);
			paused = true;
		}

		private void PlayContinueAttemptsAnimations() {
			
			vannaShooter.PlayIdleAnimation();
			currentBuddy.PlayExcitedAnimation();
		}

		public override bool IsCloseToLosing() {
			return bubbleQueue.bubbleCount <= 5;
		}

 

		public void PurchaseLetter(char letter) {
			lettersPurchased.Add(letter);
		}

        /// <summary>
        /// This is shared by purchased letters and the Guess a Letter booster. guessALetter only
        /// chooses the buzzer sound for a miss.
        /// </summary>
        public void RevealLetter(char letter, bool guessALetter = false) {

            wordBoard.MatchUpLetter(letter);

            if (!wordBoard.answerPhrase.Contains(letter.ToString())) {
                if (guessALetter) {
                    if (badLetterSfxBuzzer) {
                        AudioManager.instance.PlaySoundEffect(badLetterSfxBuzzer);
                    }
                }
                else if (badLetterSfx) {
                    AudioManager.instance.PlaySoundEffect(badLetterSfx);
                }
                vannaShooter.PlayBadLetterAnimation();
            }

            // Every matching letter bubble on the board is turned into a plain bubble. Only good
            // ones count toward correctLettersCollected, and these count for the segment win check
            // below.
            foreach (IBubble bubble in board.cells) {

                LetterBubble letterBubble = bubble as LetterBubble;

                if (letterBubble != null && letterBubble.letter == letter) {

                    //correct letters will remain on the board for the next segment
                    if (!letterBubble.wrongLetter) {
                        correctLettersCollected++;
                    }

                    ReplaceLetterBubbleWithNormalBubble(letterBubble);
                }
            }

            if (LetterRevealEvent != null) {
                LetterRevealEvent(letter);
            }
            
            // Revealing the last good letter ends the turn here with input disabled, which lets
            // the normal end-of-turn flow take over from the reveal.
            if (IsSegmentClear()){
                inputEnabled = false;
                EndTurn();
            }
            didMakeAMove = true;
        }



        /// <summary>
        /// Swaps a bubble for a new one of specialType, built from the old bubble's save data so it
        /// keeps the same cell. Without the effect, the swap happens at once. With the effect, the
        /// old cell is cleared later, but the new bubble is returned right away and is not yet on
        /// the board.
        /// </summary>
        IBubble ReplaceLetterBubbleWithNormalBubble(IBubble existingBubble, int specialType = 1, bool playSuperPopEffect = false) {
            //spawn the new bubble
            GameObject prefab = this.bubbleDatabase.GetBubblePrefab(specialType);
            GameObject clone = PoolManager.GetInstance(prefab);
            IBubble bubble = clone.GetComponent<IBubble>();

            bubble.board = board;

            //copy the data from the old bubble
            bubble.Load(existingBubble.GetSaveData());
            // This is set after Load so the saved type of the old bubble does not win over the
            // requested one.
            bubble.bubbleType = specialType;

            if (playSuperPopEffect){

                GameObject effectInstance = PoolManager.GetInstance(m_onBoardSuperSwapEffectPrefab.gameObject);
                effectInstance.transform.SetParent(bubble.bubbleArt.transform, false);
                effectInstance.transform.position = new Vector3(existingBubble.bubbleArt.gameObject.transform.position.x,existingBubble.bubbleArt.gameObject.transform.position.y,existingBubble.bubbleArt.gameObject.transform.position.z);
               effectInstance.transform.localRotation = Quaternion.identity;
               effectInstance.transform.localScale = Vector3.one;

               ParticleEffectPoolable effectPoolable = effectInstance.GetComponentInChildren<ParticleEffectPoolable>();
               float waitTime = 1.2f;
               if(effectPoolable!=null){
					effectPoolable.Play(true);
					// If the prefab has no ParticleEffectPoolable, 1.2 seconds is the fallback for
					// when the effect object goes back to the pool.
					waitTime = effectPoolable.particleSystem.main.duration;
			   }

				StartCoroutine(DoReplaceLetterBubbleWithNormalBubbleEffect(existingBubble, bubble, waitTime, effectInstance));
               
            }
            else{
                board.RemoveCell(existingBubble.col, existingBubble.row, existingBubble.layer);
                PoolManager.PoolObject(existingBubble.gameObject);
                //add the new bubble to the board
                board.SetCell(bubble.col, bubble.row, bubble, bubble.layer);         
            }

            return bubble;
        }


       /// <summary>
       /// The order matters. The old bubble leaves its cell and is pooled before the new one is set
       /// into the same cell, 0.1 s apart. Then the effect is pooled once its duration has passed.
       /// </summary>
       IEnumerator DoReplaceLetterBubbleWithNormalBubbleEffect(IBubble existingBubble, IBubble newBubble, float waitTime, GameObject newSpawn){
           yield return new WaitForSeconds(.1f);
           

        
           board.RemoveCell(existingBubble.col, existingBubble.row, existingBubble.layer);
           PoolManager.PoolObject(existingBubble.gameObject);
            yield return new WaitForSeconds(.1f);
           board.SetCell(newBubble.col, newBubble.row, newBubble, newBubble.layer);

           yield return new WaitForSeconds(waitTime);

            PoolManager.PoolObject(newSpawn);
        }






		/// <summary>
		/// The time scale stays just above zero rather than at zero, so scaled-time work still
		/// moves forward very slowly while paused.
		/// </summary>
		public override void Pause() {
			base.Pause();

			// DIRTY DIRTY DIRTY
			Time.timeScale = 0.0001f;
		}


		public override void Resume() {
			base.Resume();

			// Less DIRTY, but still DIRTY
			Time.timeScale = 1.0f;
		}

		/// <summary>
		/// Determines whether this game is won.
		/// </summary>
		/// <returns><c>true</c> if this instance is game won; otherwise, <c>false</c>.</returns>
		public override bool IsGameWon() {

            if (isWinCheatActivated) {
                return true;
            }

			return IsSegmentClear();

		}

		public int GenerateSuperWheelTargetWedge() {
			
			return wheelRandomizer.GetTargetWedge(false);
		}

		public int GenerateIapWheelTargetWedge() {

			return wheelRandomizer.GetTargetWedge(true);
		}    
		
		void Update() {

			bubbleLauncher.superFilling = boosterManager.isSuperFilling;

			//controling the look of the mini buddy
			vannaShooter.isWorried = this.IsCloseToLosing() && !IsGameWon() && !isSolvingThePuzzle;

			// The angles between 75 and 105 degrees, and angles of 0 or less, face the middle.
			if (bubbleLauncher.angle > 105)
				vannaShooter.direction = VannaShooter.Direction.left;
			else if (bubbleLauncher.angle > 0 && bubbleLauncher.angle < 75)
				vannaShooter.direction = VannaShooter.Direction.right;
			else
				vannaShooter.direction = VannaShooter.Direction.middle;
		}

        public void GiveBubbleCheat(int bubbleId) {

            
        }

        /// <summary>
        /// The time scale is set back to 1 on destroy, so a pause or win cheat does not carry over
        /// into the next screen.
        /// </summary>
        protected override void OnDestroy() {
			base.OnDestroy();

			//37610: Setting the time scale back to 1 after a win cheat happens. This needs to happen so the app
			//will function correctly in the skip level menu sequence.
			Time.timeScale = 1.0f;
		}


		/// <summary>
		/// Gives each random-letter group its own shuffled copy of the letters, so the shared lists
		/// in the level data are never shuffled in place. Entries with an empty value or "?" are
		/// skipped. A group with a null or empty list gets no dictionary entry, but an index slot.
		/// </summary>
		private LevelData SetupRandomLetters(LevelData zallavanLevelData) {
			//use a dictionary to hold our shuffled letter lists
			Dictionary<int, List<RandomLetterInfo>> shuffledLetterLists = new Dictionary<int, List<RandomLetterInfo>>();
			List<int> letterIndex = new List<int>();
			if (zallavanLevelData.randomLetterBubbles != null && zallavanLevelData.randomLetterBubbles.Length > 0) {
				for (int i = 0; i < zallavanLevelData.randomLetterBubbles.Length; i++) {
					if (zallavanLevelData.randomLetterBubbles[i].LetterList != null && zallavanLevelData.randomLetterBubbles[i].LetterList.Count > 0) {

						//37818: The randomletters were being rendered correctly. But they were saved as a list in LevelData as a class. When that happens, the class
						//has to then be passed through a deep copy. Sometimes. That was causing the random letters to be saved as a cloned duplicate of the random letter that
						//it could no longer reference. The fix is instead of shuffling LevelData's randomLetter List for each bubble that needs it,
						//create a shuffled copy of the letters to be passed along instead.
						List<RandomLetterInfo> shuffledLetters = new List<RandomLetterInfo>();
						for (int j = 0; j < zallavanLevelData.randomLetterBubbles[i].LetterList.Count; j++) {
							//make sure it actually has a letter attached
							if (!string.IsNullOrEmpty(zallavanLevelData.randomLetterBubbles[i].LetterList[j].LetterValueString)) {
								//and not a '?'
								if (zallavanLevelData.randomLetterBubbles[i].LetterList[j].LetterValueString != "?") {
									shuffledLetters.Add(RandomLetterInfo.GetClone(zallavanLevelData.randomLetterBubbles[i].LetterList[j]));
								}
							}
						}
						//shuffle the list
						Utils.MiscUtils.ShuffleList(shuffledLetters);
						//add to the dictionary
						shuffledLetterLists.Add(i, shuffledLetters);
					}
					//initialize this dictionary of ints to be used to keep track of 
					//which random letters we're using
					letterIndex.Add(-1);
				}
			}

			//the dictionary of lists has been created, now go through and set up the random letters
			if (shuffledLetterLists.Count > 0) {
				//since we have random letters, go through all the bubbles in LevelData

				if (zallavanLevelData.bubbles != null && zallavanLevelData.bubbles.Count > 0) {
					for (int i = 0; i < zallavanLevelData.bubbles.Count; i++) {
						//if this is a random letter bubble
						if (zallavanLevelData.bubbles[i].bubbleType == RANDOM_LETTER_BUBBLE) {
							//get its bubbleData
							var bubbleData = zallavanLevelData.bubbles[i].bubbleData;
							// The group index comes from the bubble data and is used directly as a
							// key and as a position in letterIndex.
							if (bubbleData.ContainsKey("zallavan_randomletterindex")) {
								//which shuffled random letter list should it use
								var randomLetterID = Convert.ToInt32(bubbleData["zallavan_randomletterindex"]);
								//increase the index
								letterIndex[randomLetterID]++;
								//set the letter this bubble should use
								var letterBubbleId = shuffledLetterLists[randomLetterID][letterIndex[randomLetterID]].LetterBubbleId;
								//figure out if the letter is in the right place or not
								var isWrongLetter = !IsPartOfAnswer(zallavanLevelData, RandomLetterInfo.GetStringFromLetterBubbleId(letterBubbleId));
								
								//now actually set the data.
								if (bubbleData.ContainsKey("zallavan_Letter")) {
									// Keys are only overwritten when they already exist. A bubble
									// missing "zallavan_Letter" or "zallavan_wrongLetter" keeps whatever it
									// was authored with.
									bubbleData["zallavan_Letter"] = letterBubbleId;
								}
								if (bubbleData.ContainsKey("zallavan_wrongLetter")) {
									bubbleData["zallavan_wrongLetter"] = isWrongLetter;
								}

								zallavanLevelData.bubbles[i].bubbleData = bubbleData;
							}
						}
					}
				}

			}

			return zallavanLevelData;
		}


		/// <summary>
		/// This is a substring test on the answer string. An empty or null value always counts as
		/// not part of the answer.
		/// </summary>
		private bool IsPartOfAnswer(LevelData zallavanLevelData, string value) {
			if (string.IsNullOrEmpty(value)) {
				return false;
			}

			var retVal = zallavanLevelData.levelSettings.gameBoard.answer.Contains(value);


			return retVal;
		}

        /// <summary>
        /// Replaces some visible bubbles with the on-board super bubble type.
        /// </summary>
        public void
		    ReplaceWrongBubbles(float delay)
		{
		    SpellCheckBoosterActive = true;
		    StartCoroutine(DoReplaceWrongBubbles(delay));
		}

		/// <summary>
		/// Swaps up to ONBOARDSUPER_BUBBLESTOREPLACE random visible bubbles of the listed types
		/// into the configured type, using at least 1. The visible band is the last maxRowsOnScreen
		/// rows, with the top clamped to 0.
		/// </summary>
		private IEnumerator DoReplaceWrongBubbles(float delay)
		{
			yield return new WaitForSeconds(delay);

		    var bubblesThatCanBeReplaced = new List<IBubble>();

            int bottomRow = board.rowCount;
            int topRow = board.rowCount - board.maxRowsOnScreen;
           
            if (topRow < 0) {
                topRow = 0;
            }

            List<int> legalSwapBubbleIds = new List<int>() {
                1,
                6,
                8,
                1002,
                12,
                16
            };

            // set topRow to our minimum row value so we are only going to swap bubbles that the player can see
            for (var index = 0; index < board.cells.Length; index++) {
                if (board.cells[index] != null && board.cells[index].row >= topRow && board.cells[index].row <= bottomRow) {
                    
                    for (int i=0; i<legalSwapBubbleIds.Count; i++) {
                        if (board.cells[index].bubbleType == legalSwapBubbleIds[i]) {
                            bubblesThatCanBeReplaced.Add(board.cells[index]);
                            // Setting i past the end stops the inner loop, so each cell is added
                            // at most once.
                            i = legalSwapBubbleIds.Count + 1;
                        }
                    }
                }
            }

            int numberToReplace = GameConstants.ints["ONBOARDSUPER_BUBBLESTOREPLACE"];
            if (numberToReplace < 1) {
                numberToReplace = 1;
            }
            int bubbleTypeToReplaceTo = GameConstants.ints["ONBOARDSUPER_BUBBLEID_TOREPLACEWITH"];

            if (bubblesThatCanBeReplaced.Count > 0) {

                // If fewer bubbles qualify than were asked for, all of them are replaced.
                if (bubblesThatCanBeReplaced.Count < numberToReplace) {
                    LogIt.Warn(this, "On board Super Booster - Was trying to replace more legal bubbles than we found.");
                    numberToReplace = bubblesThatCanBeReplaced.Count;
                }
                // Each pick is removed from the list, so no bubble is replaced twice.
                do {
                    int rando = UnityEngine.Random.Range(0, bubblesThatCanBeReplaced.Count);
                    ReplaceLetterBubbleWithNormalBubble(bubblesThatCanBeReplaced[rando], bubbleTypeToReplaceTo, true);
                    bubblesThatCanBeReplaced.RemoveAt(rando);
                    numberToReplace--;
                    if (bubblesThatCanBeReplaced.Count == 0) {
                        numberToReplace = -1;
                    }
                } while (numberToReplace > 0);
            }
            else {
                LogIt.Warn(this, "On Board Super Booster - Could not find enough bubbles to replace.");
            }
        }
	}
}
