/*
 * Runs a single bubble-shooter level session on top of BaseGame. Init stores the services, the
 * level identity and the testing flag. The overridden hooks then load level data, instantiate the
 * shooter and the HUD, and subscribe to HUD, booster-manager and shooter events. Most of those
 * events lead to paired Open/Close popup methods: each Open fetches a popup by name from the popup
 * service and attaches handlers, and the matching Close fetches the popup by the same name and
 * removes the same handlers, so every Open must be followed by its own Close. Purchases spend
 * coins through SaveService, and an unaffordable purchase opens the currency store. Win and Lose
 * record stats and minimap progress, losing passes through second-chance offers chosen by a cohort
 * constant, and GoToWorldMap picks the next scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Utilites;
using UnityEngine;
using Utils;

namespace QuameVio.ZallaVan
{
	/// <summary>
	/// Subclasses only have to supply the win popup through GetWinPopup; the rest of the level flow
	/// is handled here.
	/// </summary>
	public abstract class Game : BaseGame
	{
		/// <summary>
		/// Instantiated in InitializeBubbleShooter. It must implement IZallaVanBubbleShooter,
		/// because zallavanBubbleShooter casts with "as", and Bind and most handlers dereference
		/// that result.
		/// </summary>
		[SerializeField] protected BubbleShooter.BubbleShooter bubbleShooterPrefab;
		[SerializeField] protected BaseGameplayHUD hudPrefab;
		[SerializeField] protected BaseGameplayHUD webglHudPrefab;
		
		/// <summary>
		/// Init copies this into worldMapSceneName when the level runs in testing mode.
		/// </summary>
		[SerializeField] protected string levelEditorSceneName = "LevelEditor";
		
		[SerializeField] protected AudioClip loseBgm;
		[SerializeField] protected AudioClip winBgm;
		[SerializeField] protected AudioClip activateSuperSfx;
		[SerializeField] private AudioClip VannaSpinVo;
		[SerializeField] private AudioClip VannaFreeSpinVo;
		[SerializeField] private InviteFriendsController m_inviteFriendsController;
		
		/// <summary>
		/// Key under which PerformanceCounter collects frame timings, from StartGame until
		/// GoToWorldMap finishes them.
		/// </summary>
		private const string fpsTrackerForLevelKey = "Level_FPS_Tracker";

		/// <summary>
		/// OnImpulsePurchaseClicked sets this to false. Closing the purchase-success, purchase-fail
		/// or multi-reward popup sets it back to true. After a shown in-app message,
		/// SecondChanceIAMLoop waits on this flag before it opens the lose popup.
		/// </summary>
		private bool m_isIAMDoneWaitingForOtherPopups = true;

		/// <summary>
		/// Lets the level-1 free-spin voice-over play at most once per Game instance. The super
		/// wheel and the IAP wheel share this flag.
		/// </summary>
		private bool notPlayed = true;

		private AdLoadingPopup adLoadingPopup;

		protected SaveService saveService;
		protected ISocialService socialService;
		protected ZALLAVANPurchaseService purchaseService;
		protected LevelManager levelManager;
		protected HeartReplenishTimer heartTimer;
		protected TreasureHuntItemDatabase m_treasureHuntItemDatabase;
		
		/// <summary>
		/// Raised when the intro, super or IAP wheel reports its spin ended, before that wheel's
		/// popup is closed.
		/// </summary>
		public event Action SpinEvent;

		/// <summary>
		/// Initialize resets this to false. When it is true, OnActivateIntroBoosterEvent clears the
		/// booster-activating state without checking the intro wedge.
		/// </summary>
		public bool skipIntroSpin { get; set; }
		
		/// <summary>
		/// Computed in Initialize from whether levelResults already holds an entry for this level
		/// index at that moment.
		/// </summary>
		public bool hasBeatenBefore { get; private set; }

		public IZallaVanBubbleShooter zallavanBubbleShooter
		{
			get
			{
				return this.bubbleShooter as IZallaVanBubbleShooter;
			}
		}

		public ZallaVanGameplayHud zallaVanGameplayHud
		{
			get
			{
				return this.gameplayHud as ZallaVanGameplayHud;
			}
		}

		private int m_levelIndexBacking;
		/// <summary>
		/// Zero-based index. Analytics, stats and minimap progress all use levelIndex + 1, so index
		/// 0 is reported as level 1. The setter logs and assigns only when the value actually
		/// changes.
		/// </summary>
		public int levelIndex
		{
			get
			{
				return m_levelIndexBacking;
			}
			private set
			{
				if (m_levelIndexBacking != value)
				{
					LogIt.Garth(this, "Setting levelIndex from " + m_levelIndexBacking + " to " + value); 
					m_levelIndexBacking = value;
				}
			}
		}

		public bool isTesting { get; private set; }

		/// <summary>
		/// Read from the level configuration on every access, not cached.
		/// </summary>
		public bool isMinimap
		{
			get { return BaseGameInitializer.GetLevelConfiguration("isMinimap", false); }
		}

		public string levelFileNameWithoutExt { get; private set; }

		/// <summary>
		/// These three flags are set once, in UseBoosters, from the pre-game level configuration.
		/// </summary>
		public bool MegaSpinBoosterActive { get; private set; }
		public bool PlusBubbleBoosterActive { get; private set; }
		public bool SpellCheckBoosterActive { get; private set; }

		private Tutorial m_tutorial;
		public Tutorial Tutorial
		{
			get { return m_tutorial; }
			private set { m_tutorial = value; }
		}

		/// <summary>
		/// Set after a correct solve. From then on, Update keeps the buy-more-bubbles button hidden
		/// for the rest of the level.
		/// </summary>
		private bool stopShowingAddBubbles;

		private AnimatorPopup connectingPopup;

		/// <summary>
		/// Records which popup started a buy-bubbles or solve purchase, so the shared purchase
		/// handlers close the right one. OpenSecondChancePopup sets it to true; OpenAddBubblesPopup
		/// and OpenSolvePuzzlePopup set it to false.
		/// </summary>
		private bool m_openedFromSecondChance = false;

		/// <summary>
		/// Wedge index chosen in OpenIntroWheelPopup. It is read again by
		/// OnActivateIntroBoosterEvent and CloseIntroWheelPopup, so all three work with the same
		/// wedge.
		/// </summary>
		private int m_introTargetWedge;

		/// <summary>
		/// True while a SuperDelay coroutine is waiting. Repeated super requests during the wait do
		/// not start another coroutine.
		/// </summary>
		private bool superWaiting;

		/// <summary>
		/// Counts finished end-game solve attempts. Once it is above zero,
		/// OpenBonusModeSecondChance offers the hint popup instead of the solve popup.
		/// </summary>
		private int secondChances;

		protected abstract WinPopup GetWinPopup();

		/// <summary>
		/// All fields are assigned before base.Init runs. m_inviteFriendsController must be set in
		/// the inspector, because it is initialised here with the social service.
		/// </summary>
		public void Init(int levelIndex, string levelFileNameWithoutExt, bool isTesting, SaveService saveService, PopupService popupService, ISocialService socialService, ZALLAVANPurchaseService purchaseService, HeartReplenishTimer heartTimer, LevelManager levelManager, Camera uiCamera, AnimatorPopup connectingPopup, AdLoadingPopup adLoadingPopup, TreasureHuntItemDatabase treasureHuntItemDatabase, Tutorial tutorialManager)
		{
			LogIt.Garth(this, "Setting levelIndex to " + levelIndex);
			this.levelIndex = levelIndex;
			this.saveService = saveService;
			this.socialService = socialService;
			this.purchaseService = purchaseService;
			this.heartTimer = heartTimer;
			this.connectingPopup = connectingPopup;
			this.levelManager = levelManager;
			this.isTesting = isTesting;
			this.levelFileNameWithoutExt = levelFileNameWithoutExt;
			this.adLoadingPopup = adLoadingPopup;
			Tutorial = tutorialManager;
			m_treasureHuntItemDatabase = treasureHuntItemDatabase;

			worldMapSceneName = isTesting ? levelEditorSceneName : worldMapSceneName;
			
			m_inviteFriendsController.Init(socialService);
			
			base.Init(popupService, uiCamera);
			// The flag is a plain threshold on the index: 9000 sets it, 8999 clears it.
			// GoToWorldMap resets it to false.
			Sony.Analytics.IsPlayingCruiseShip = levelIndex >= 9000;
		}

		protected override void Initialize()
		{
			base.Initialize();
			this.skipIntroSpin = false;
			
			// Checked before any result from this play could be written, so it reflects earlier
			// plays only.
			this.hasBeatenBefore = this.saveService.playerData.levelResults.ContainsKey(this.levelIndex);
			
			Sony.Analytics.SwrveNamedEvent("GamePlay_start");
			Sony.Analytics.Basic_Event("gamePlay_start");
			Sony.Analytics.SetCurrentPlayLevelForSwrve(this.levelIndex + 1);
			
			// Stats tracking starts with the one-based level number. Win, the quit paths and the
			// lose paths later close it through UserLevelStats.FinishTracking.
			UserLevelStats.BeginTracking(this.levelIndex + 1);
			MissionManager.Instance.CreateSnapShot();
		}
		
		/// <summary>
		/// Level data sources are tried in order. When testing, data comes from resources by file
		/// name. For a minimap level it comes from the download manager, using the "levelFileName"
		/// configuration. Whenever levelData is still null after that, the level manager loads it
		/// by levelIndex. A failed minimap load therefore falls back to the regular level with the
		/// same index. The empty-bubble checks only log, and loading continues.
		/// </summary>
		protected override BubbleShooter.BubbleShooter InitializeBubbleShooter()
		{
			BubbleShooter.BubbleShooter bubbleShooter = UnityEngine.Object.Instantiate<BubbleShooter.BubbleShooter>(this.bubbleShooterPrefab);
			LevelData levelData = null;

			if (this.isTesting)
			{
				
				levelData = BubbleShooter.LevelLoader.Instance.LoadFromResources(this.levelFileNameWithoutExt) as LevelData;

				if (levelData.bubbles[0].bubbleData == null)
				{
					LogIt.Error(this, "Did not get any bubbles when loading from resources.");
				}
			}
			else if (BaseGameInitializer.GetLevelConfiguration("isMinimap", false))
			{
				string minimapLevelFileName = BaseGameInitializer.GetLevelConfiguration<string>("levelFileName", null);
				levelData = BubbleShooter.LevelLoader.Instance.LoadFromDownloadManager(minimapLevelFileName) as LevelData;
				if (levelData == null)
				{
					LogIt.Error(this, "Error loading minimap level " + minimapLevelFileName);
				}
			}

			// This fallback covers the normal case and any minimap load that returned null.
			if (levelData == null)
			{
				levelData = levelManager.Load(this.levelIndex);
				if (levelData.bubbles[0].bubbleData == null)
				{
					LogIt.Error(this, "Did not get any bubbles when loading from the level manager.");
				}
			}

			// Init runs before Load, so the shooter is set up before level data is applied.
			bubbleShooter.Init();
			bubbleShooter.Load(levelData);
			return bubbleShooter;
		}
		
		/// <summary>
		/// Records bubbles used and score, and reports the score and the win to the mission
		/// manager. Minimap progress is written only outside testing mode.
		/// </summary>
		protected override void Win()
		{
			if (winBgm)
			{
				AudioManager.instance.PlayBackgroundMusic(this.winBgm);
			}
			
			UserLevelStats.bubblesUsed = this.zallavanBubbleShooter.bubbleShooter.turnCount;
			UserLevelStats.score = bubbleShooter.score;
			MissionManager.Instance.ReportScore(bubbleShooter.score);
			MissionManager.Instance.ReportLevelWon();
			
			int lev = this.levelIndex + 1;
			// The "Level_complete" event fires only when grouping leaves the one-based number
			// unchanged. For example, index 4 becomes 5 and is sent when GetGroupedLevelNumber(5)
			// returns 5; any other return skips the event.
			lev = Sony.Analytics.GetGroupedLevelNumber(lev);

			if (lev == this.levelIndex + 1)
			{
				var p = new Dictionary<string, string>
				{
					{"value", lev.ToString()}
				};
				Sony.Analytics.SwrveNamedEvent("Level_complete", p);
			}

			UserLevelStats.FinishTracking(LevelOutcome.WON, false);
			Sony.Analytics.SwrveNamedEvent("Gameplay Ended - Win");

			// Minimap progress is written only for real minimap plays. The editor and normal
			// levels fall through to the log line.
			if (this.isTesting == false && this.isMinimap == true)
			{
				LogIt.Garth(this, "Setting LevelNumberCompleted to " + (this.levelIndex + 1));
				
				var wheelModel = new WheelMinimapModel();
				wheelModel.LastLevelOutcome = "WIN";
				wheelModel.LastLevelOutcomeTime = (DateTimeOffset)ServerTime.GetCurrentServerDateTime();
				var newLevelNumber = this.levelIndex + 1;
				// Max keeps LevelNumberCompleted from going down. If the model starts at 7 and
				// index 2 (level 3) is won, it stays 7.
				wheelModel.LevelNumberCompleted = Mathf.Max(wheelModel.LevelNumberCompleted, newLevelNumber);
				Sony.Analytics.CruiseShip_Event(Sony.CruiseShipEffector.PROGRESS, wheelModel.ActiveEventId, newLevelNumber);

				// An extra WON event fires only when the completed level number is exactly 5.
				if (newLevelNumber == 5)
				{
					Sony.Analytics.CruiseShip_Event(Sony.CruiseShipEffector.WON, wheelModel.ActiveEventId, newLevelNumber);
				}

				// The best result is keyed by the zero-based index, while LevelNumberCompleted
				// above uses the one-based number.
				wheelModel.SetBestLevelResult(this.levelIndex, this.bubbleShooter.score, this.bubbleShooter.stars);
				wheelModel.Save();
			}
			else
			{
				LogIt.Garth(this, "Not setting the MinimapLevelNumberCompleted because we are testing or it is not a minimap. isTesting: " + this.isTesting + ". isMinimap: " + this.isMinimap);
			}
		}

		/// <summary>
		/// Always instantiates hudPrefab. The prefab must be a ZallaVanGameplayHud, because
		/// zallaVanGameplayHud casts with "as", and Bind and Update use that cast.
		/// </summary>
		protected override BaseGameplayHUD InitializeHUD()
		{
			BaseGameplayHUD hud = null;

			hud = UnityEngine.Object.Instantiate<BaseGameplayHUD>(this.hudPrefab);

			return hud;
		}

		/// <summary>
		/// Each subscription here has a matching removal in Unbind; a new handler must be added to
		/// both. The booster manager's SuperButtonForce uses the same handler as the HUD super
		/// button.
		/// </summary>
		protected override void Bind()
		{
			base.Bind();
			
			this.zallaVanGameplayHud.SuperButtonClickEvent += OnSuperButtonClicked;
			this.zallaVanGameplayHud.VowelButtonClickEvent += OnVowelButtonClicked;
			this.zallaVanGameplayHud.ScaledSolveButtonClickEvent += OnClickScaledSolveStoreButton;
			this.zallaVanGameplayHud.BuyMoreBubblesButtonClickEvent += OnBuyMoreBubblesFromHUDClicked;
			
			m_inviteFriendsController.InviteFriendsCompleteEvent += OnInviteFriendsCompleteEvent;
			m_inviteFriendsController.NoConnectionEvent += OnNoConnectionEvent;
			m_inviteFriendsController.StartInviteFriendsEvent += OnStartInviteFriendsEvent;

			this.zallavanBubbleShooter.boosterManager.SuperButtonForce += OnSuperButtonClicked;
			this.zallavanBubbleShooter.boosterManager.BoosterBubbleThrownEvent += OnBoosterBubbleThrownEvent;
			this.zallavanBubbleShooter.StartGuessALetterEvent += OnStartGuessALetterEvent;
			this.zallavanBubbleShooter.ActivateIntroBoosterEvent += OnActivateIntroBoosterEvent;
		}
		
		protected override void Unbind()
		{
			// A missing HUD, or one that is not a ZallaVanGameplayHud, returns before any removal,
			// and base.Unbind is skipped too.
			if (this.zallaVanGameplayHud == null)
			{
				return;
			}
			
			this.zallaVanGameplayHud.SuperButtonClickEvent -= OnSuperButtonClicked;
			this.zallaVanGameplayHud.VowelButtonClickEvent -= OnVowelButtonClicked;
			this.zallaVanGameplayHud.ScaledSolveButtonClickEvent -= OnClickScaledSolveStoreButton;
			this.zallaVanGameplayHud.BuyMoreBubblesButtonClickEvent -= OnBuyMoreBubblesFromHUDClicked;
			
			m_inviteFriendsController.InviteFriendsCompleteEvent -= OnInviteFriendsCompleteEvent;
			m_inviteFriendsController.NoConnectionEvent -= OnNoConnectionEvent;
			m_inviteFriendsController.StartInviteFriendsEvent -= OnStartInviteFriendsEvent;

			this.zallavanBubbleShooter.boosterManager.SuperButtonForce -= OnSuperButtonClicked;
			this.zallavanBubbleShooter.boosterManager.BoosterBubbleThrownEvent -= OnBoosterBubbleThrownEvent;
			this.zallavanBubbleShooter.StartGuessALetterEvent -= OnStartGuessALetterEvent;
			this.zallavanBubbleShooter.ActivateIntroBoosterEvent -= OnActivateIntroBoosterEvent;
			
			base.Unbind();
		}

		/// <summary>
		/// UseBoosters is attached after the shooter starts and removes itself when it runs, so
		/// pre-game boosters apply once per StartGame.
		/// </summary>
		public override void StartGame()
		{
			this.bubbleShooter.StartGame();
			
			this.bubbleShooter.IntroEvent += UseBoosters;
			
			// Marked done here as well as in IntroWheelDone, so the flag is already set whether or
			// not an intro wheel is later shown.
			this.zallavanBubbleShooter.isIntroSpinDone = true;
			
			QuameVio.Utilites.PerformanceCounter.StartTrackingFPS(fpsTrackerForLevelKey);
		}

		/// <summary>
		/// Reads the three pre-game booster flags, then resets them in the configuration so they
		/// are used up and not applied again on the next play. Each active booster is recorded as 1
		/// in the stats.
		/// </summary>
		private void UseBoosters()
		{
			this.bubbleShooter.IntroEvent -= UseBoosters;

			MegaSpinBoosterActive = BaseGameInitializer.GetLevelConfiguration("preGameBoosterActive_MegaSpin", false);
			PlusBubbleBoosterActive = BaseGameInitializer.GetLevelConfiguration("preGameBoosterActive_PlusBubbles", false);
			SpellCheckBoosterActive = BaseGameInitializer.GetLevelConfiguration("preGameBoosterActive_SpellCheck", false);
		
			BaseGameInitializer.SetLevelConfiguration("preGameBoosterActive_MegaSpin", false);
			BaseGameInitializer.SetLevelConfiguration("preGameBoosterActive_PlusBubbles", false);
			BaseGameInitializer.SetLevelConfiguration("preGameBoosterActive_SpellCheck", false);

			if (PlusBubbleBoosterActive)
			{
				// Adds bubbles gradually, through a coroutine, rather than in one step.
				StartCoroutine(PlayGiveBubblesEffect());
				UserLevelStats.prebooster_plusBubbles = 1;
			}

			if (MegaSpinBoosterActive)
			{
				// The Mega Spin booster opens the intro wheel once the board is idle.
				StartCoroutine(WaitThenDoIntroSpin());
				UserLevelStats.prebooster_megaSpin = 1;
			}

			if (SpellCheckBoosterActive)
			{
				// Spell Check asks the shooter to replace wrong bubbles, passing 0.1.
				zallavanBubbleShooter.ReplaceWrongBubbles(0.1f);
				
				UserLevelStats.prebooster_spellCheck = 1;
			}
		}

		/// <summary>
		/// Waits at least 0.5 s: one fixed 0.25 s wait, then a do-while that waits at least once
		/// more. After that it polls every 0.25 s until input is enabled, no tutorial popup is
		/// showing, and the launcher is neither shooting nor aiming. Only then does it open the
		/// intro wheel.
		/// </summary>
		IEnumerator WaitThenDoIntroSpin()
		{
			yield return new WaitForSeconds(0.25f);

			do
			{
				yield return new WaitForSeconds(0.25f);
			}
			while (this.bubbleShooter.inputEnabled == false
				|| Tutorial.HasTutorialPopup
				|| this.bubbleShooter.bubbleLauncher.shooting
				|| this.bubbleShooter.bubbleLauncher.isAiming);

			OpenIntroWheelPopup();
		}

		/// <summary>
		/// Adds one bubble each time more than 0.5 s of frame time has built up. The timer resets
		/// to zero rather than carrying over the excess, so with an amount of 3 the bubbles arrive
		/// over roughly 1.5 s or a little more.
		/// </summary>
		IEnumerator PlayGiveBubblesEffect()
		{
			int numberOfFreeBubbles = GameConstants.ints["PREGAME_PLUSBUBBLE_AMOUNT"];
			
			float m_timer = 0;
		
			do
			{
				m_timer += Time.deltaTime;

				if (m_timer > 0.5f)
				{
					m_timer = 0;
					this.bubbleShooter.bubbleQueue.bubbleCount = this.bubbleShooter.bubbleQueue.bubbleCount + 1;
					numberOfFreeBubbles--;
				}
				
				yield return new WaitForEndOfFrame();
				
			} while (numberOfFreeBubbles > 0);
		}

		/// <summary>
		/// The cohort constant picks the first offer. Traced through the cancel handlers: cohort 1
		/// goes add bubbles, then solve, then loss; cohort 2 goes solve, then add bubbles, then
		/// loss; cohort 3 goes add bubbles, then loss; cohort 4 goes solve, then loss. Any other
		/// value, such as 0, opens the combined second-chance popup.
		/// </summary>
		protected override void Lose()
		{
			LogIt.Jones("Using second chance cohort - " + GameConstants.ints["SECOND_CHANCE_COHORT"]);
			switch (GameConstants.ints["SECOND_CHANCE_COHORT"])
			{
				case 1:
				case 3:
					OpenAddBubblesPopup();
					break;
				case 2:
				case 4:
					OpenSolvePuzzlePopup();
					break;
				default:
					OpenSecondChancePopup();
					break;
			}
			
			UserLevelStats.bubblesUsed = this.zallavanBubbleShooter.bubbleShooter.turnCount;
			Sony.Analytics.SwrveNamedEvent("Gameplay Ended - Loss");
			
			// A minimap loss records only the outcome and its time; LevelNumberCompleted is left
			// unchanged.
			if (this.isMinimap)
			{
				var wheelModel = new WheelMinimapModel();
				wheelModel.LastLevelOutcome = "LOSE";
				wheelModel.LastLevelOutcomeTime = (DateTimeOffset)ServerTime.GetCurrentServerDateTime();
				wheelModel.Save();
			}
		}
	    
		/// <summary>
		/// Turns the HUD on and clears the booster-activating state, except when the intro wedge is
		/// a free vowel or free consonant. For those two types the state stays set here, and
		/// OnGuessALetterPopupOutroEvent clears it after the guess-a-letter popup finishes its
		/// outro.
		/// </summary>
		private void OnActivateIntroBoosterEvent()
		{
			this.gameplayHud.isOn = true;
			
			if (!this.skipIntroSpin)
			{
				WheelWedgeData data = this.zallavanBubbleShooter.wheelRandomizer.iapWheelWedgeDatabase.wedgeData[m_introTargetWedge];
				if (data.boosterType != BoosterType.freeVowel && data.boosterType != BoosterType.freeConsonant)
				{
					this.zallavanBubbleShooter.SetBoosterActivating(false);
				}
			}
			else
			{
				this.zallavanBubbleShooter.SetBoosterActivating(false);
			}
		}

		/// <summary>
		/// Polls once per frame until the wheel area is clear, then calls OnSuperButtonClicked
		/// again. That call passes the check and resets superWaiting.
		/// </summary>
		IEnumerator SuperDelay()
		{
			while (this.zallavanBubbleShooter.isClearForWheel == false)
			{
				yield return null;
			}
		
			OnSuperButtonClicked();
		}
		
		/// <summary>
		/// If the wheel area is not clear, the request is deferred through SuperDelay. Otherwise a
		/// charged super opens the super wheel. Without a charge, a stored Mega Spin leads to the
		/// use-spin confirmation, and with none stored the buy-spin popup opens.
		/// </summary>
		protected virtual void OnSuperButtonClicked()
		{
			if (this.zallavanBubbleShooter.isClearForWheel == false)
			{
				if (superWaiting == false)
				{
					StartCoroutine(SuperDelay());
				}
				
				superWaiting = true;
				return;
			}
			
			superWaiting = false;
			
			Sony.Analytics.SwrveNamedEvent("SpinWheel_button");
			Sony.Analytics.Basic_Event("spinWheel_btn");
			
			if (this.zallavanBubbleShooter.boosterManager.UseSuper())
			{
				if (activateSuperSfx)
				{
					AudioManager.instance.PlaySoundEffect(this.activateSuperSfx);
				}
				
				Sony.Analytics.SwrveNamedEvent("SpinWheel_chargedClicked");
				Sony.Analytics.Basic_Event("spinWheel_charged_clicked");
				OpenSuperWheelPopup();
			}
			else // No free spins
			{
				
				if (SaveService.instance.playerData.GetTrackedBoosterQuantity(TrackedBoosterType.Ingame_MegaSpin) > 0)
				{
					OpenUseSpinPopup();
				}
				else
				{
					OpenBuySpinPopup();
				}
			}
		}

		/// <summary>
		/// The buy-more-bubbles button shows only while 1 to 5 bubbles remain, the game is not won,
		/// and no correct solve has happened. A count of 5 shows it; 6 or 0 hides it.
		/// </summary>
		protected override void Update()
		{
			base.Update();

			if (this.bubbleShooter.IsGameWon() || this.stopShowingAddBubbles)
			{
				this.zallaVanGameplayHud.BuyMoreBubblesButtonSetActive(false);
			}
			else
			{
				this.zallaVanGameplayHud.BuyMoreBubblesButtonSetActive(this.bubbleShooter.bubbleQueue.bubbleCount <= 5 && this.bubbleShooter.bubbleQueue.bubbleCount != 0);
			}
		}

		protected virtual void OnVowelButtonClicked()
		{
			// With no bubbles left, the vowel button does nothing.
			if (this.bubbleShooter.bubbleQueue.bubbleCount > 0)
			{
				Sony.Analytics.SwrveNamedEvent("VowelStore_button");
				Sony.Analytics.Basic_Event("vowelStore_btn");
				OpenVowelStorePopup();
			}
		}

		protected override void Pause()
		{
			
			Sony.Analytics.SwrveNamedEvent("Pause_button");
			Sony.Analytics.Basic_Event("pause_btn");
			
			// In testing mode, pause leaves straight to the editor instead of opening the pause
			// popup.
			if (this.isTesting)
			{
				GoToWorldMap();
			}
			else
			{
				OpenPausePopup();
			}
		}
		
		/// <summary>
		/// FPS tracking is always finished, but it is reported only outside testing. The scene is
		/// chosen in this order: the level editor when testing, then the minimap, then the world
		/// map. Load-time tracking starts only for the last two.
		/// </summary>
		protected override void GoToWorldMap()
		{
			
			Sony.Analytics.IsPlayingCruiseShip = false;
			var results = PerformanceCounter.FinishTrackingFPS(fpsTrackerForLevelKey);

			if (!this.isTesting)
			{
				Sony.Analytics.FPS_Track_Level((this.levelIndex + 1), 
					results.averageFPS, 
					results.averageMS, 
					results.lowestFPS, 
					results.lowestMS, 
					results.highestAverageRollingFPS, 
					results.highestAverageRollingMS, 
					results.lowestAverageRollingFPS,
					results.lowestAverageRollingMS, 
					results.stutterFrameCount);
			}

			if (this.isTesting)
			{
				LoadingScreen.LoadLevel(Scenes.LevelEditor.Name);
			} 
			else if (this.isMinimap)
			{
				PerformanceCounter.StartTrackingLoadTime(Sony.LoadType.GAME_CRUISE.ToString());
				LoadingScreen.LoadLevel(Scenes.Minimap.Name);
			}
			else
			{
				PerformanceCounter.StartTrackingLoadTime(Sony.LoadType.GAME_MAP.ToString());
				LoadingScreen.LoadLevel(Scenes.WorldMap.Name);
			}
		}

		/// <summary>
		/// Testing mode can always afford a purchase. Otherwise a balance equal to the price is
		/// enough, for example 100 coins for a price of 100.
		/// </summary>
		private bool CanBuy(int price)
		{
			if (this.saveService.playerData.GetCoins() >= price || this.isTesting)
			{
				return true;
			}

			return false;
		}

		protected void InviteFriends()
		{
			this.m_inviteFriendsController.InviteFriends("game");
		}
		
		private void OnInviteFriendsCompleteEvent(bool success)
		{
			// Hides the connecting popup whether or not the invite succeeded.
			this.connectingPopup.isOn = false;
		}

		private void OnStartInviteFriendsEvent()
		{
			this.connectingPopup.isOn = true;
		}
		
		/// <summary>
		/// The sound toggles start in the "on" state only when their volume is exactly 0, because
		/// isOn here means muted. ClosePausePopup removes all four handlers, and both the resume
		/// and quit paths go through it.
		/// </summary>
		private void OpenPausePopup()
		{
			PausePopup popup = this.popupService.GetPopup<PausePopup>("PausePopup");
			popup.levelIndex = this.levelIndex;
			popup.SetSfxToggleValue(AudioManager.instance.sfxVolume == 0f);
			popup.SetBgmToggleValue(AudioManager.instance.bgmVolume == 0f);
			popup.SfxToggleEvent += OnPausePopupSfxToggled;
			popup.BgmToggleEvent += OnPausePopupBgmToggled;
			popup.QuitEvent += OnPausePopupQuitClicked;
			popup.CloseEvent += OnPausePopupCloseClicked;

			this.popupService.OpenPopup(popup);
			
			Sony.Analytics.SwrveNamedEvent("Pause_prompt_open");
			Sony.Analytics.Basic_Event("pausePrompt_open");
		}

		private void OnPausePopupCloseClicked()
		{
			ClosePausePopup();
			
			Sony.Analytics.SwrveNamedEvent("Pause_prompt_resume_button");
			Sony.Analytics.Basic_Event("pausePrompt_resume_btn");
		}

		private void OnPausePopupSfxToggled(bool isOn)
		{
			// isOn means muted. true gives volume 0 and stores isSfxOn = false; false gives volume
			// 1 and stores true. The setting is saved at once.
			float volue = !isOn ? 1f : 0f;
			AudioManager.instance.SetSoundEffectsVolume(volue);

			saveService.playerData.playerPrefs.isSfxOn = volue == 1f;
			this.saveService.Save();
			
			Sony.Analytics.SwrveNamedEvent("SettingsSFX_button");
			Sony.Analytics.Basic_Event("settings_sfx_btn");
		}

		private void OnPausePopupBgmToggled(bool isOn)
		{
			// Same inversion as the sound-effects toggle, applied to music and stored in isBgmOn.
			float volue = !isOn ? 1f : 0f;
			AudioManager.instance.SetBackgroundMusicVolume((!isOn) ? 1f : 0f);
			saveService.playerData.playerPrefs.isBgmOn = volue == 1f;
			this.saveService.Save();
			
			Sony.Analytics.SwrveNamedEvent("SettingsBGM_button");
			Sony.Analytics.Basic_Event("settings_bgm_btn");
		}

		/// <summary>
		/// With unlimited lives, quitting asks for confirmation and records the quit as soon as
		/// that popup opens. Without unlimited lives, quitting after a move asks whether to give up
		/// a heart; quitting before any move leaves at once at no cost.
		/// </summary>
		private void OnPausePopupQuitClicked()
		{
			ClosePausePopup();
			
			Sony.Analytics.SwrveNamedEvent("pausePrompt_quit_button");
			Sony.Analytics.Basic_Event("pausePrompt_quit_button");

			if (UnlimitedLivesChecker.Instance.HasUnlimitedLives == false)
			{
				if (this.zallavanBubbleShooter.bubbleShooter.didMakeAMove)
				{
					OpenLoseHeartConfirmationPopup();
				}
				else
				{
					GoToWorldMap();
					UserLevelStats.FinishTracking(LevelOutcome.QUIT, false);
				}
			}
			else
			{
				OpenReturnToMapPopup();
				UserLevelStats.FinishTracking(LevelOutcome.QUIT, false);
			}
		}
		
		private void ClosePausePopup()
		{
			// Removes the handlers from the instance GetPopup returns for the same name that
			// OpenPausePopup used.
			PausePopup popup = this.popupService.GetPopup<PausePopup>("PausePopup");
			popup.SfxToggleEvent -= OnPausePopupSfxToggled;
			popup.BgmToggleEvent -= OnPausePopupBgmToggled;
			popup.QuitEvent -= OnPausePopupQuitClicked;
			popup.CloseEvent -= OnPausePopupCloseClicked;

			this.popupService.ClosePopup(popup);
		}

		private void OpenReturnToMapPopup()
		{
			ConfirmCancelPopup popup = this.popupService.GetPopup<ConfirmCancelPopup>("ReturnToMapPopup");
			popup.ConfirmEvent += OnReturnToMapPopupConfirmClicked;
			popup.CancelEvent += OnReturnToMapPopupCloseClicked;

			this.popupService.OpenPopup(popup);
		}

		private void OnReturnToMapPopupCloseClicked()
		{
			CloseReturnToMapPopup();
		}

		private void OnReturnToMapPopupConfirmClicked()
		{
			CloseReturnToMapPopup();
			GoToWorldMap();
		}

		private void CloseReturnToMapPopup()
		{
			ConfirmCancelPopup popup = this.popupService.GetPopup<ConfirmCancelPopup>("ReturnToMapPopup");
			popup.ConfirmEvent -= OnReturnToMapPopupConfirmClicked;
			popup.CancelEvent -= OnReturnToMapPopupCloseClicked;

			this.popupService.ClosePopup(popup);
		}

		private void OpenLoseHeartConfirmationPopup()
		{
			ConfirmCancelPopup popup = this.popupService.GetPopup<ConfirmCancelPopup>("ReturnToMapPopupLoseHeart");
			popup.ConfirmEvent += LoseHeartConfirmationPopupConfirmClicked;
			popup.CancelEvent += LoseHeartConfirmationPopupCloseClicked;

			this.popupService.OpenPopup(popup);
		}

		/// <summary>
		/// The heart is taken only if a move was made, and it is saved before the scene changes.
		/// </summary>
		private void LoseHeartConfirmationPopupConfirmClicked()
		{
			CloseLoseHeartConfirmationPopup();

			if (this.zallavanBubbleShooter.bubbleShooter.didMakeAMove)
			{
				Sony.Analytics.Hearts_Event(HeartsEffector.LEVEL_QUIT, 1);
				saveService.playerData.life--;
				saveService.Save();
			}
			
			UserLevelStats.FinishTracking(LevelOutcome.QUIT, false);
			
			GoToWorldMap();
		}

		private void LoseHeartConfirmationPopupCloseClicked()
		{
			CloseLoseHeartConfirmationPopup();
		}

		private void CloseLoseHeartConfirmationPopup()
		{
			ConfirmCancelPopup popup = this.popupService.GetPopup<ConfirmCancelPopup>("ReturnToMapPopupLoseHeart");
			popup.ConfirmEvent -= LoseHeartConfirmationPopupConfirmClicked;
			popup.CancelEvent -= LoseHeartConfirmationPopupCloseClicked;

			this.popupService.ClosePopup(popup);
		}

		/// <summary>
		/// A stored Solve booster skips the store popup and goes straight to the confirm logic,
		/// which uses up one stored booster.
		/// </summary>
		private void OnClickScaledSolveStoreButton()
		{
			if (SaveService.instance.playerData.GetTrackedBoosterQuantity(TrackedBoosterType.Ingame_Solve) > 0)
			{
				ScaledSolvePopupConfirmClicked();
			}
			else
			{
				OpenScaledSolveStorePopup();
			}
		}
		
		/// <summary>
		/// Computed as base + (letters remaining − 1) × scale, then clamped to at most max and at
		/// least base. With base 100, scale 20 and max 300: 5 letters gives 180, 15 letters gives
		/// 380 and is capped to 300, 0 letters gives 80 and is raised to 100. The base clamp runs
		/// last, so it wins if max is below base.
		/// </summary>
		private int ScaledSolveCost()
		{
			int cost = GameConstants.ints["SCALED_SOLVE_BASE_COST"];
			cost += (this.zallavanBubbleShooter.goodLettersRemaining - 1) * GameConstants.ints["SCALED_SOLVE_SCALE_COST"];

			if (cost > GameConstants.ints["SCALED_SOLVE_MAX_COST"])
			{
				cost = GameConstants.ints["SCALED_SOLVE_MAX_COST"];
			}

			if (cost < GameConstants.ints["SCALED_SOLVE_BASE_COST"])
			{
				cost = GameConstants.ints["SCALED_SOLVE_BASE_COST"];
			}

			return cost;
		}

		protected virtual void OpenScaledSolveStorePopup()
		{
			PurchaseConfirmationPopup popup = this.popupService.GetPopup<PurchaseConfirmationPopup>("SolveThePuzzlePopup");
			popup.ConfirmEvent += ScaledSolvePopupConfirmClicked;
			popup.CancelEvent += ScaledSolvePopupCancelClicked;
			popup.costLabel = Utils.MiscUtils.AddCommasToNumber(this.ScaledSolveCost().ToString());
			this.popupService.OpenPopup(popup);
			
			Sony.Analytics.Basic_Event("ScaledSolvePopup_opened");
		}

		/// <summary>
		/// Uses a stored Solve booster when one exists. Otherwise it charges the scaled cost; when
		/// the purchase quantity is above 1, the extra units are banked as stored boosters and one
		/// is used now. A quantity of 3 banks 2. If the player cannot pay, the currency store
		/// opens.
		/// </summary>
		protected virtual void ScaledSolvePopupConfirmClicked()
		{
			if (SaveService.instance.playerData.GetTrackedBoosterQuantity(TrackedBoosterType.Ingame_Solve) > 0)
			{
				SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Ingame_Solve, -1);
				OpenScaledSolveThePuzzleGame();
			}
			else
			{
				var cost = this.ScaledSolveCost();
				int nextPurchaseQuantity = TrackedBoosterTypeHelpers.GetPurchaseQuantity(TrackedBoosterType.Ingame_Solve);
				if (this.CanBuy(cost))
				{
					if (nextPurchaseQuantity - 1 > 0)
					{
						SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Ingame_Solve, nextPurchaseQuantity - 1);
						SaveService.instance.Save();
					}
					
					this.saveService.playerData.SpendCoins(cost, "Scaled Solve", CoinEffector.SCALED_SOLVE);
					this.saveService.Save();
					this.CloseScaledSolvePopup();
					this.OpenScaledSolveThePuzzleGame();
					
					Sony.Analytics.SwrveNamedEvent("InGameScaledSolve_purchaseComplete");
					Sony.Analytics.Basic_Event("ScaledSolve_iap_purchaseComplete");
				}
				else
				{
					OpenCurrencyStorePopup();
					
					Sony.Analytics.SwrveNamedEvent("InGameScaledSolve_purchaseAttempt");
					Sony.Analytics.Basic_Event("ScaledSolve_iap_purchaseAttempt");
				}
			}
		}
		
		/// <summary>
		/// The in-game solve variant passes false to SolveThePuzzle and disables shooting and the
		/// HUD. Input comes back in the complete or outro handler.
		/// </summary>
		private void OpenScaledSolveThePuzzleGame()
		{
			SolveThePuzzleKeyboard popup = this.popupService.GetPopup<SolveThePuzzleKeyboard>("SolveThePuzzleKeyboard");
			popupService.OpenPopup(popup);
			this.zallavanBubbleShooter.SolveThePuzzle(popup, false);
			this.gameplayHud.isOn = false;
			this.zallavanBubbleShooter.SolveThePuzzleCompleteEvent += OnScaledSolveThePuzzleGameCompleteEvent;
			this.zallavanBubbleShooter.SolveThePuzzleStartOutroEvent += OnSolveThePuzzleStartOutroEvent;
			UserLevelStats.solveAttempts++;
			this.zallavanBubbleShooter.bubbleShooter.inputEnabled = false;
		}

		/// <summary>
		/// A correct guess wins the level and hides the buy-bubbles button. A wrong guess only
		/// counts as incorrect and play resumes, unlike the end-game solve, which loses.
		/// </summary>
		private void OnScaledSolveThePuzzleGameCompleteEvent(bool correctGuess)
		{
			this.zallavanBubbleShooter.SolveThePuzzleCompleteEvent -= OnScaledSolveThePuzzleGameCompleteEvent;
			if (correctGuess)
			{
				this.stopShowingAddBubbles = true;
				
				Sony.Analytics.Basic_Event("Solve_puzzle_correct");
				Sony.Analytics.Solve_Event(this.ScaledSolveCost(),
					"IN-GAME",
					UserLevelStats.solveAttempts,
					true);
				UserLevelStats.solveStatus = SolveStatus.CORRECT;
				zallavanBubbleShooter.bubbleShooter.Win();				
			}
			else
			{
				Sony.Analytics.Basic_Event("Solve_puzzle_incorrect");
				Sony.Analytics.Solve_Event(this.ScaledSolveCost(),
					"IN-GAME",
					UserLevelStats.solveAttempts,
					false);
				UserLevelStats.solveStatus = SolveStatus.INCORRECT;
				UserLevelStats.solveIncorrect++;
			}

			this.gameplayHud.isOn = true;
			this.zallavanBubbleShooter.bubbleShooter.inputEnabled = true;
		}
		
		protected virtual void ScaledSolvePopupCancelClicked()
		{
			CloseScaledSolvePopup();				
		}
		
		protected virtual void CloseScaledSolvePopup()
		{
			PurchaseConfirmationPopup popup = this.popupService.GetPopup<PurchaseConfirmationPopup>("SolveThePuzzlePopup");
			popup.ConfirmEvent -= ScaledSolvePopupConfirmClicked;
			popup.CancelEvent -= ScaledSolvePopupCancelClicked;
			this.popupService.ClosePopup(popup);
			Sony.Analytics.Basic_Event("ScaledSolvePopup_closed");
		}
		
		/// <summary>
		/// Any thrown booster counts as a move, which affects heart deduction on quit and on losing
		/// app focus. Only store boosters are removed from the saved inventory.
		/// </summary>
		private void OnBoosterBubbleThrownEvent(BubbleBooster thrownBubbleBooster)
		{
			this.zallavanBubbleShooter.bubbleShooter.didMakeAMove = true;

			if (this.zallavanBubbleShooter.boosterManager.IsAStoreBooster(thrownBubbleBooster))
			{
				this.saveService.playerData.boosterInventory.Remove(thrownBubbleBooster.boosterType);
				this.saveService.Save();

				var boosterName = thrownBubbleBooster.name.Replace("(Clone)", string.Empty).Substring(thrownBubbleBooster.name.IndexOf("_") + 1);
				
				UserLevelStats.TrackBoosterUsed(thrownBubbleBooster.boosterType);
			}
		}
		
		private void OnWatchRewardedVideoClicked(char vowel)
		{
			Action callback = () =>
			{
				this.OnVowelStoreFreeVowelEarned(vowel);
				this.adLoadingPopup.isOn = false;
			};
			this.adLoadingPopup.text = "LOADING...";
			this.adLoadingPopup.isOn = true;
		}
		
		public void OnDeeplinkToVowelStore()
		{
			OpenVowelStorePopup();
		}
		
		/// <summary>
		/// Every letter is re-enabled first, then letters already bought or already revealed on the
		/// board are disabled. This clears state left over from a previous visit.
		/// CloseVowelStorePopup undoes the HUD, input and keyboard changes and removes the three
		/// handlers.
		/// </summary>
		protected virtual void OpenVowelStorePopup()
		{
			Sony.Analytics.SwrveNamedEvent("VowelStore_open");
			Sony.Analytics.Basic_Event("vowelStore_open");
			TempVowelStorePopup popup = this.popupService.GetPopup<TempVowelStorePopup>("VowelStorePopup");
			this.gameplayHud.isOn = false;
			this.bubbleShooter.inputEnabled = false;
			this.zallavanBubbleShooter.wordBoard.SetKeyboardOn(true);
			popup.CloseEvent += OnVowelStorePopupCloseClicked;
			popup.ButtonClickEvent += OnVowelStorePopupButtonClicked;
			popup.RewardedVideoClickEvent += OnWatchRewardedVideoClicked;
			popup.CheckIfRewardedVideoAllowed();
			popup.EnableAllLetters();

			foreach (char letter in this.zallavanBubbleShooter.lettersPurchased)
			{
				popup.DisableLetter(letter);
			}
			
			foreach (char letter in this.zallavanBubbleShooter.wordBoard.revealedLetters)
			{
				popup.DisableLetter(letter);
			}

			this.popupService.OpenPopup(popup);
		}
		
		protected virtual void OnVowelStorePopupCloseClicked()
		{
			CloseVowelStorePopup();
		}
		
		/// <summary>
		/// Reveals the letter without calling PurchaseLetter, so it is not added to the purchased
		/// letters the way a paid vowel is.
		/// </summary>
		private void OnVowelStoreFreeVowelEarned(char letter)
		{
			this.zallavanBubbleShooter.RevealLetter(letter);
			CloseVowelStorePopup();

			Sony.Analytics.Basic_Event("vowel_free_earned");
		}
		
		/// <summary>
		/// Uses a stored vowel booster first, reported with a cost of 0. Otherwise it charges
		/// coins, with the same testing bypass as CanBuy, and banks purchase quantity − 1 extra
		/// boosters. A paid vowel is both purchased and revealed, and the store closes. Without
		/// enough coins the vowel store stays open and the currency store opens.
		/// </summary>
		protected virtual void OnVowelStorePopupButtonClicked(char letter)
		{
			if (SaveService.instance.playerData.GetTrackedBoosterQuantity(TrackedBoosterType.Ingame_Vowel) > 0)
			{
				SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Ingame_Vowel, -1);
				this.zallavanBubbleShooter.PurchaseLetter(letter);
				this.zallavanBubbleShooter.RevealLetter(letter);
				CloseVowelStorePopup();
				
				Sony.Analytics.Basic_Event("vowel_" + letter + "_purchaseComplete");
				Sony.Analytics.VirtualPurchase_Event("InGameVowel", 0, this.levelIndex + 1);
				UserLevelStats.PurchasedVowel(letter);
			}
			else
			{
				var cost = TrackedBoosterTypeHelpers.GetBoosterCost(TrackedBoosterType.Ingame_Vowel);
				int nextPurchaseQuantity = TrackedBoosterTypeHelpers.GetPurchaseQuantity(TrackedBoosterType.Ingame_Vowel);
				
				if (this.saveService.playerData.GetCoins() >= cost || this.isTesting)
				{
					if (nextPurchaseQuantity - 1 > 0)
					{
						SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Ingame_Vowel, nextPurchaseQuantity - 1);
						SaveService.instance.Save();
					}
					
					this.saveService.playerData.SpendCoins(cost, "Buy Vowel - " + letter, CoinEffector.BUY_VOWEL);
					this.saveService.Save();
					this.zallavanBubbleShooter.PurchaseLetter(letter);
					this.zallavanBubbleShooter.RevealLetter(letter);
					CloseVowelStorePopup();
								
			
					Sony.Analytics.SwrveNamedEvent("Vowel_" + letter + "_purchaseComplete");
					Sony.Analytics.Basic_Event("vowel_" + letter + "_purchaseComplete");
					Sony.Analytics.VirtualPurchase_Event("InGameVowel", cost, this.levelIndex + 1);
					UserLevelStats.PurchasedVowel(letter);
				}
				else
				{
					Sony.Analytics.SwrveNamedEvent("Vowel_" + letter + "_purchaseAttempt");
					Sony.Analytics.Basic_Event("vowel_" + letter + "_purchaseAttempt");

					OpenCurrencyStorePopup();
				}
			}
		}
		
		protected void CloseVowelStorePopup()
		{
			Sony.Analytics.SwrveNamedEvent("VowelStore_close");
			Sony.Analytics.Basic_Event("vowelStore_closed");
			TempVowelStorePopup popup = this.popupService.GetPopup<TempVowelStorePopup>("VowelStorePopup");
			this.gameplayHud.isOn = true;
			this.bubbleShooter.inputEnabled = true;
			this.zallavanBubbleShooter.wordBoard.SetKeyboardOn(false);
			popup.CloseEvent -= OnVowelStorePopupCloseClicked;
			popup.ButtonClickEvent -= OnVowelStorePopupButtonClicked;
			popup.RewardedVideoClickEvent -= OnWatchRewardedVideoClicked;

			this.popupService.ClosePopup(popup);
		}

		/// <summary>
		/// Confirm means replay and cancel means quit. CloseLosePopup removes both handlers.
		/// </summary>
		protected void OpenLosePopup()
		{
			SoClosePopup popup = this.popupService.GetPopup<SoClosePopup>("LosePopup");
			popup.ConfirmEvent += OnLosePopupReplayClicked;
			popup.CancelEvent += OnLosePopupQuitClicked;

			this.popupService.OpenPopup(popup);

			if (this.loseBgm)
			{
				AudioManager.instance.PlayBackgroundMusic(this.loseBgm);
			}
		}

		protected virtual void OnLosePopupQuitClicked()
		{
			Sony.Analytics.SwrveNamedEvent("LoseQuit_button");
			Sony.Analytics.Basic_Event("losePrompt_quit_btn");

			UserLevelStats.FinishTracking(LevelOutcome.LOST, false);

			CloseLosePopup();

			GoToWorldMap();
		}

		/// <summary>
		/// The loss is recorded with retry set to true before lives are checked. With no lives
		/// left, the lose popup stays open and the buy-hearts popup opens, so the player has to
		/// press replay again after buying.
		/// </summary>
		protected virtual void OnLosePopupReplayClicked()
		{
			Sony.Analytics.SwrveNamedEvent("LoseRetry_button");
			Sony.Analytics.Basic_Event("losePrompt_retry_btn");

			UserLevelStats.FinishTracking(LevelOutcome.LOST, true);
			
			if (UnlimitedLivesChecker.Instance.HasUnlimitedLives == false)
			{
				if (this.saveService.playerData.life > 0)
				{
					CloseLosePopup();
					this.Replay();
				}
				else
				{
					OpenBuyHeartsPopup();
				}
			}
			else
			{
				CloseLosePopup();
				this.Replay();
			}
		}
		
		protected virtual void CloseLosePopup()
		{
			SoClosePopup popup = this.popupService.GetPopup<SoClosePopup>("LosePopup");
			popup.ConfirmEvent -= OnLosePopupReplayClicked;
			popup.CancelEvent -= OnLosePopupQuitClicked;

			this.popupService.ClosePopup(popup);
		}

		/// <summary>
		/// Sets m_openedFromSecondChance so the shared buy handlers close this popup rather than
		/// the single-offer popups. Closing it leads to OnSecondChancePopupCloseClicked.
		/// </summary>
		protected void OpenSecondChancePopup()
		{
			Sony.Analytics.SwrveNamedEvent("SoftExtinctBubble_prompt_open");
			Sony.Analytics.Basic_Event("secondChance_prompt");
			SecondChancePopup popup = this.popupService.GetPopup<SecondChancePopup>("SecondChancePopup");
			m_openedFromSecondChance = true;
			popup.costLabelBubbles = GameConstants.ints["IAP_SECONDCHANCE_COST"].ToString();
			popup.costLabelSolve = TrackedBoosterTypeHelpers.GetBoosterCost(TrackedBoosterType.Ingame_Solve).ToString();
			popup.ClickAddBubblesButtonEvent += this.OnAddBubblesPopupBuyClicked;
			popup.ClickSolvePuzzleButtonEvent += this.OnSolveThePuzzleBuyClicked;
			popup.CloseEvent += OnSecondChancePopupCloseClicked;

			this.popupService.OpenPopup(popup);
		}

		/// <summary>
		/// Before any end-game solve attempt, this shows BonusSolvePopup, whose confirm starts the
		/// solve and whose cancel is wired to the add-bubbles purchase. After at least one attempt,
		/// it shows the hint popup, whose retry reuses the lose-popup replay handler.
		/// </summary>
		protected virtual void OpenBonusModeSecondChance()
		{
			// Show Hint popup with "show letter"
			if (this.secondChances > 0)
			{
				BonusModeHintPopup popup = PopupService.instance.GetPopup<BonusModeHintPopup>("BonusModeHintPopup");
				popup.ConfirmEvent += this.OnHintBuyClicked;
				popup.CancelEvent += this.OnHintPopupCloseClicked;
				popup.RetryEvent += this.OnLosePopupReplayClicked;

				PopupService.instance.OpenPopup(popup);
				return;
			}
			
			// Show normal SolveThePuzzle popup
			ConfirmCancelPopup popup2 = PopupService.instance.GetPopup<ConfirmCancelPopup>("BonusSolvePopup");
			popup2.ConfirmEvent += this.OnBonusSolveThePuzzleClicked;
			popup2.CancelEvent += this.OnAddBubblesPopupBuyClicked;

			PopupService.instance.OpenPopup(popup2);
		}

		/// <summary>
		/// Charges the flat Solve booster cost, reveals one free letter from the bonus-mode word
		/// board, closes the hint popup and opens the solve game 2 s later. The shooter must be a
		/// ZallaVanBonusModeBubbleShooter, because the cast result is used directly.
		/// </summary>
		private void OnHintBuyClicked()
		{
			int price = TrackedBoosterTypeHelpers.GetBoosterCost(TrackedBoosterType.Ingame_Solve);
			if (this.CanBuy(price))
			{
				this.saveService.playerData.SpendCoins(price, "Solve the puzzle", CoinEffector.SOLVE_THE_PUZZLE);
				this.saveService.Save();
				
				ZallaVanBonusModeBubbleShooter bubbleShooter = this.bubbleShooter as ZallaVanBonusModeBubbleShooter;
				bubbleShooter.RevealLetter((char)bubbleShooter.wordBoard.GetFreeLetter('?'), true);
				
				CloseHintPopup();
				StartCoroutine(DelayedSolve());
				return;
			}

			OpenCurrencyStorePopup();
			Sony.Analytics.Basic_Event("Solve_puzzle_needCoins");
		}
		
		protected IEnumerator DelayedSolve()
		{
			yield return new WaitForSeconds(2f);

			OpenSolveThePuzzleGame();
			
			Sony.Analytics.VirtualPurchase_Event("solve_the_puzzle", TrackedBoosterTypeHelpers.GetBoosterCost(TrackedBoosterType.Ingame_Solve), this.levelIndex + 1);
			Sony.Analytics.Basic_Event("Solve_puzzle_purchased");
		}

		/// <summary>
		/// Takes a heart whenever lives are limited, with no move check, then records the loss and
		/// leaves for the map.
		/// </summary>
		protected virtual void OnHintPopupCloseClicked()
		{
			if (!UnlimitedLivesChecker.Instance.HasUnlimitedLives)
			{
				Sony.Analytics.Hearts_Event(HeartsEffector.LEVEL_LOST, 1);
				saveService.playerData.life--;
				saveService.Save();
			}
			
			CloseHintPopup();
			
			Sony.Analytics.Basic_Event("losePrompt_quit_btn");
			UserLevelStats.FinishTracking(LevelOutcome.LOST, false);

			CloseLosePopup();

			GoToWorldMap();
		}
		
		protected virtual void CloseHintPopup()
		{
			BonusModeHintPopup popup = PopupService.instance.GetPopup<BonusModeHintPopup>("BonusModeHintPopup");
			popup.ConfirmEvent -= this.OnHintBuyClicked;
			popup.CancelEvent -= this.OnHintPopupCloseClicked;
			popup.RetryEvent -= this.OnLosePopupReplayClicked;

			PopupService.instance.ClosePopup(popup);
		}
		
		protected virtual void CloseBonusModeSecondChance()
		{
			ConfirmCancelPopup popup = PopupService.instance.GetPopup<ConfirmCancelPopup>("BonusSolvePopup");
			popup.ConfirmEvent -= this.OnBonusSolveThePuzzleClicked;
			popup.CancelEvent -= this.OnAddBubblesPopupBuyClicked;

			PopupService.instance.ClosePopup(popup);
		}

		private void OnBonusSolveThePuzzleClicked()
		{
			CloseBonusModeSecondChance();
			OpenSolveThePuzzleGame();
		}

		/// <summary>
		/// A heart is taken only if a move was made and lives are limited. Only cohort 0 closes
		/// SecondChancePopup here; cohorts 1 to 4 arrive from cancel handlers that already closed
		/// their own popup. Every path then waits in SecondChanceIAMLoop before the lose popup
		/// opens.
		/// </summary>
		protected virtual void OnSecondChancePopupCloseClicked()
		{
			if (!UnlimitedLivesChecker.Instance.HasUnlimitedLives && this.zallavanBubbleShooter.bubbleShooter.didMakeAMove)
			{
				Sony.Analytics.Hearts_Event(HeartsEffector.LEVEL_LOST, 1);
				saveService.playerData.life--;
				saveService.Save();
			}
			
			int cohortNumber = GameConstants.ints["SECOND_CHANCE_COHORT"];

			switch (cohortNumber)
			{
				case 0:

					CloseSecondChancePopup();
					break;
			}

			StartCoroutine(SecondChanceIAMLoop());
		}

		IEnumerator SecondChanceIAMLoop()
		{
			bool loop = true;
			bool wasIAMShown = false;
			// Reset before the request, so the wait below only holds when an impulse purchase
			// started from the message sets it back to false.
			m_isIAMDoneWaitingForOtherPopups = true;

			Action<bool> onIamDismissed = (bool wasShown) =>
			{
				wasIAMShown = wasShown;
				loop = false;
			};

			const string IamKey = "iam.secondChanceDeclined";
			
			var ltvEvents = new Dictionary<string, string>();
			ltvEvents.Add("levelNumber", (this.levelIndex + 1).ToString());
			
			// The dismiss callback ends the frame loop below and records whether a message was
			// actually shown.
			Sony.IAM.Request(IamKey, ltvEvents, onIamDismissed);
			
			while(loop)
			{
				yield return new WaitForEndOfFrame();
			}

			// The 25 s guard is counted with Time.deltaTime. If no purchase popup ever closes, the
			// lose popup still opens once that time has passed.
			if (wasIAMShown)
			{
				float crashGuard = 25f;
				while (m_isIAMDoneWaitingForOtherPopups == false && crashGuard > 0f)
				{
					yield return new WaitForEndOfFrame();
					crashGuard -= Time.deltaTime;
				}
			}
			
			yield return new WaitForEndOfFrame();

			// Waits until no popup is active, so the lose popup never opens on top of another
			// popup.
			while (this.popupService.activePopup != null)
			{
				yield return new WaitForEndOfFrame();
			}
			
			this.OpenLosePopup();
		}

		/// <summary>
		/// OnCloseEvent is static. Removing the handler here makes each subscription from
		/// OpenPurchaseSuccessPopup fire once.
		/// </summary>
		private void PurchaseSuccessfulPopup_OnCloseEvent()
		{
			PurchaseSuccessfulPopup.OnCloseEvent -= PurchaseSuccessfulPopup_OnCloseEvent;
			m_isIAMDoneWaitingForOtherPopups = true;
		}

		protected void CloseSecondChancePopup()
		{
			SecondChancePopup popup = this.popupService.GetPopup<SecondChancePopup>("SecondChancePopup");
			popup.ClickAddBubblesButtonEvent -= this.OnAddBubblesPopupBuyClicked;
			popup.ClickSolvePuzzleButtonEvent -= this.OnSolveThePuzzleBuyClicked;
			popup.CloseEvent -= OnSecondChancePopupCloseClicked;

			this.popupService.ClosePopup(popup);
		}

		private void OnBuyMoreBubblesFromHUDClicked()
		{
			this.OpenAddBubblesPopupFromHUD();
		}

		private void OpenAddBubblesPopupFromHUD()
		{
			PurchaseConfirmationPopup popup = this.popupService.GetPopup<PurchaseConfirmationPopup>("AddBubblesPopup");
			popup.costLabel = GameConstants.ints["IAP_SECONDCHANCE_COST"].ToString();
			popup.ConfirmEvent += OnAddBubblesPopupFromHUDBuyClicked;
			popup.CancelEvent += OnAddBubblesPopupFromHUDCloseClicked;

			this.popupService.OpenPopup(popup);
		}

		/// <summary>
		/// Charges PLUSBUBBLE_BEFORELOSE_COST and adds PLUSBUBBLE_BEFORELOSE_AMOUNT bubbles. Once
		/// the count is at least 2, the visible queue is filled to two entries, repositioned, and
		/// the aim line is refreshed for the active bubble. With 1 bubble left and 5 added, the
		/// count becomes 6 and one more queue bubble is generated.
		/// </summary>
		private void OnAddBubblesPopupFromHUDBuyClicked()
		{
			int price = GameConstants.ints["PLUSBUBBLE_BEFORELOSE_COST"];

			if (this.CanBuy(price))
			{
				this.saveService.playerData.SpendCoins(price, "Low on bubbles", CoinEffector.LOW_BUBBLES);
				this.saveService.Save();
				
				Sony.Analytics.VirtualPurchase_Event("InGameEarlySecondChance", price, this.levelIndex + 1);
				
				CloseAddBubblesPopupFromHUD();
				this.bubbleShooter.bubbleQueue.bubbleCount += GameConstants.ints["PLUSBUBBLE_BEFORELOSE_AMOUNT"];
				if (this.bubbleShooter.bubbleQueue.bubbleCount >= 2)
				{
					while (this.bubbleShooter.bubbleQueue.bubbles.Length < 2)
					{
						// A failed generation breaks out of the loop; without the break, the while
						// condition would never change.
						bool bubbleGenerated = this.bubbleShooter.bubbleQueue.GenerateNextBubble(false);
						if (!bubbleGenerated)
						{
							LogIt.Error(this, "Failed to generate bubble");
							break;
						}
					}
					this.bubbleShooter.bubbleQueue.Reposition();
					(this.bubbleShooter.bubbleLauncher as ZallaVanBubbleLauncher).SetBubbleAimLineForBubble(this.bubbleShooter.bubbleQueue.activeBubble.bubbleType);
				}
				
				return;
			}
			
			OpenCurrencyStorePopup();
		}

		private void OnAddBubblesPopupFromHUDCloseClicked()
		{
			CloseAddBubblesPopupFromHUD();
		}

		private void CloseAddBubblesPopupFromHUD()
		{
			PurchaseConfirmationPopup popup = this.popupService.GetPopup<PurchaseConfirmationPopup>("AddBubblesPopup");
			popup.ConfirmEvent -= OnAddBubblesPopupFromHUDBuyClicked;
			popup.CancelEvent -= OnAddBubblesPopupFromHUDCloseClicked;

			this.popupService.ClosePopup(popup);
		}
		
		/// <summary>
		/// Clears m_openedFromSecondChance, so OnAddBubblesPopupBuyClicked closes this popup after
		/// paying.
		/// </summary>
		private void OpenAddBubblesPopup()
		{
			PurchaseConfirmationPopup popup = this.popupService.GetPopup<PurchaseConfirmationPopup>("AddBubblesPopup");
			popup.costLabel = GameConstants.ints["IAP_SECONDCHANCE_COST"].ToString();
			popup.ConfirmEvent += OnAddBubblesPopupBuyClicked;
			popup.CancelEvent += OnAddBubblesPopupCancelClicked;
			m_openedFromSecondChance = false;

			this.popupService.OpenPopup(popup);
		}

		/// <summary>
		/// This handler is shared by three popups. After paying, it closes the bonus-mode popup
		/// when the shooter is bonus mode, otherwise the second-chance popup if that one opened the
		/// purchase, otherwise the add-bubbles popup. The shooter's SecondChance then continues the
		/// level.
		/// </summary>
		protected virtual void OnAddBubblesPopupBuyClicked()
		{
			Sony.Analytics.SwrveNamedEvent("SecondChanceSpin_button");
			Sony.Analytics.Basic_Event("secondChance_btn");
		
			var price = GameConstants.ints["IAP_SECONDCHANCE_COST"];

			if (this.CanBuy(price))
			{
				this.saveService.playerData.SpendCoins(price, "Second chance bubbles", CoinEffector.SECOND_CHANCE);
				this.saveService.Save();
				UserLevelStats.secondChancesPurchased++;
				
				Sony.Analytics.VirtualPurchase_Event("InGameSecondChance", price, this.levelIndex + 1);
				
				ZallaVanBonusModeBubbleShooter zallaVanBonusModeBubbleShooter = this.bubbleShooter as ZallaVanBonusModeBubbleShooter;
			
				if (zallaVanBonusModeBubbleShooter != null)
				{
					this.CloseBonusModeSecondChance();
				}
				else if (m_openedFromSecondChance)
				{
					this.CloseSecondChancePopup();
				}
				else
				{
					this.CloseAddBubblesPopup();
				}
				
				this.bubbleShooter.SecondChance();
			}
			else
			{
				OpenCurrencyStorePopup();	
			}
		}

		/// <summary>
		/// After closing, cohort 1 goes on to the solve offer and cohorts 2 and 3 end as a loss.
		/// Other cohorts stop here.
		/// </summary>
		private void OnAddBubblesPopupCancelClicked()
		{
			CloseAddBubblesPopup();
			
			switch (GameConstants.ints["SECOND_CHANCE_COHORT"])
			{
				case 1:
					this.OpenSolvePuzzlePopup();
					break;
				case 2:
				case 3:
					this.OnSecondChancePopupCloseClicked();
					break;
			}
		}

		private void CloseAddBubblesPopup()
		{
			PurchaseConfirmationPopup popup = this.popupService.GetPopup<PurchaseConfirmationPopup>("AddBubblesPopup");
			popup.ConfirmEvent -= OnAddBubblesPopupBuyClicked;
			popup.CancelEvent -= OnAddBubblesPopupCancelClicked;

			this.popupService.ClosePopup(popup);
		}

		/// <summary>
		/// The label shows the scaled cost, which is the same value OnSolveThePuzzleBuyClicked
		/// charges.
		/// </summary>
		private void OpenSolvePuzzlePopup()
		{
			m_openedFromSecondChance = false;
			PurchaseConfirmationPopup popup = this.popupService.GetPopup<PurchaseConfirmationPopup>("SolveThePuzzlePopup");
			popup.costLabel = this.ScaledSolveCost().ToString();
			popup.ConfirmEvent += OnSolveThePuzzleBuyClicked;
			popup.CancelEvent += OnSolveThePuzzleCancelClicked;

			this.popupService.OpenPopup(popup);
		}

		/// <summary>
		/// Charges the scaled cost and banks purchase quantity − 1 extra Solve boosters. It closes
		/// whichever popup opened the purchase, based on m_openedFromSecondChance, then starts the
		/// end-game solve.
		/// </summary>
		private void OnSolveThePuzzleBuyClicked()
		{
			var cost = this.ScaledSolveCost();
			int nextPurchaseQuantity = TrackedBoosterTypeHelpers.GetPurchaseQuantity(TrackedBoosterType.Ingame_Solve);
			if (this.CanBuy(cost))
			{
				if (nextPurchaseQuantity - 1 > 0)
				{
					SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Ingame_Solve, nextPurchaseQuantity - 1);
					SaveService.instance.Save();
				}
				
				this.saveService.playerData.SpendCoins(cost, "Solve the puzzle", CoinEffector.SOLVE_THE_PUZZLE);
				this.saveService.Save();
				
				if (m_openedFromSecondChance)
				{
					this.CloseSecondChancePopup();
				}
				else
				{
					this.CloseSolvePuzzlePopup();
				}
				
				this.OpenSolveThePuzzleGame();
				Sony.Analytics.VirtualPurchase_Event("solve_the_puzzle", TrackedBoosterTypeHelpers.GetBoosterCost(TrackedBoosterType.Ingame_Solve), this.levelIndex + 1);
				Sony.Analytics.Basic_Event("Solve_puzzle_purchased");
			}
			else
			{
				OpenCurrencyStorePopup();
				Sony.Analytics.Basic_Event("Solve_puzzle_needCoins");
			}
		}

		private void OnSolveThePuzzleCancelClicked()
		{
			// After closing, cohort 2 goes on to the add-bubbles offer and cohorts 1 and 4 end as
			// a loss.
			CloseSolvePuzzlePopup();
			
			switch (GameConstants.ints["SECOND_CHANCE_COHORT"])
			{
				case 2:
					this.OpenAddBubblesPopup();
					break;
				case 1:
				case 4:
					this.OnSecondChancePopupCloseClicked();
					break;
			}
		}

		private void CloseSolvePuzzlePopup()
		{
			PurchaseConfirmationPopup popup = this.popupService.GetPopup<PurchaseConfirmationPopup>("SolveThePuzzlePopup");
			popup.ConfirmEvent -= OnSolveThePuzzleBuyClicked;
			popup.CancelEvent -= OnSolveThePuzzleCancelClicked;

			this.popupService.ClosePopup(popup);
		}
		
		/// <summary>
		/// End-game solve. Unlike the in-game variant, it does not pass false to SolveThePuzzle and
		/// does not disable shooter input here.
		/// </summary>
		private void OpenSolveThePuzzleGame()
		{
			SolveThePuzzleKeyboard popup = this.popupService.GetPopup<SolveThePuzzleKeyboard>("SolveThePuzzleKeyboard");
			popupService.OpenPopup(popup);
			this.zallavanBubbleShooter.SolveThePuzzle(popup);
			this.gameplayHud.isOn = false;
			this.zallavanBubbleShooter.SolveThePuzzleCompleteEvent += OnSolveThePuzzleGameCompleteEvent;
			this.zallavanBubbleShooter.SolveThePuzzleStartOutroEvent += OnSolveThePuzzleStartOutroEvent;
			UserLevelStats.solveAttempts++;
		}

		/// <summary>
		/// Each finished attempt increments secondChances. A correct guess wins; a wrong one calls
		/// Lose on the shooter, ending the level.
		/// </summary>
		private void OnSolveThePuzzleGameCompleteEvent(bool correctGuess)
		{
			this.gameplayHud.isOn = true;
			
			this.zallavanBubbleShooter.SolveThePuzzleCompleteEvent -= OnSolveThePuzzleGameCompleteEvent;
			this.secondChances++;

			if (correctGuess)
			{
				this.stopShowingAddBubbles = true;

				Sony.Analytics.Basic_Event("Solve_puzzle_correct");
				Sony.Analytics.Solve_Event(
					TrackedBoosterTypeHelpers.GetBoosterCost(TrackedBoosterType.Ingame_Solve),
					"END-GAME", UserLevelStats.solveAttempts, true);
				UserLevelStats.solveStatus = SolveStatus.CORRECT;
				(this.zallavanBubbleShooter as IZallaVanBubbleShooter).bubbleShooter.Win();
			}
			else
			{
				Sony.Analytics.Basic_Event("Solve_puzzle_incorrect");
				Sony.Analytics.Solve_Event(
					TrackedBoosterTypeHelpers.GetBoosterCost(TrackedBoosterType.Ingame_Solve),
					"END-GAME", UserLevelStats.solveAttempts, false);
				UserLevelStats.solveStatus = SolveStatus.INCORRECT;
				UserLevelStats.solveIncorrect++;
				(this.zallavanBubbleShooter as IZallaVanBubbleShooter).bubbleShooter.Lose();
			}
		}
		
		/// <summary>
		/// Shared by both solve variants. It closes the keyboard, removes its own subscription and
		/// re-enables shooting.
		/// </summary>
		private void OnSolveThePuzzleStartOutroEvent()
		{
			SolveThePuzzleKeyboard popup = this.popupService.GetPopup<SolveThePuzzleKeyboard>("SolveThePuzzleKeyboard");
			popupService.ClosePopup(popup);
			
			this.zallavanBubbleShooter.SolveThePuzzleStartOutroEvent -= OnSolveThePuzzleStartOutroEvent;
			this.zallavanBubbleShooter.bubbleShooter.inputEnabled = true;
		}
		
		private void OnStartGuessALetterEvent(LetterType letterType, int letterCount)
		{
			OpenGuessALetterPopup(letterType, letterCount);
		}

		private void OpenGuessALetterPopup(LetterType letterType, int letterCount = 3)
		{
			// lettersToGuess is set before StartGuessALetter so the shooter knows how many letters
			// this popup takes.
			this.zallavanBubbleShooter.lettersToGuess = letterCount;
			GuessALetterKeyboard popup = this.popupService.GetPopup<GuessALetterKeyboard>("GuessALetterKeyboard");
			this.zallavanBubbleShooter.StartGuessALetter(popup, letterType);
			this.zallavanBubbleShooter.LetterGuessedEvent += OnLetterGuessedEvent;
			this.popupService.OpenPopup(popup);
		}

		private void OnLetterGuessedEvent(char letterGuessed)
		{
			CloseGuessALetterPopup();
		}

		private void CloseGuessALetterPopup()
		{
			GuessALetterKeyboard popup = this.popupService.GetPopup<GuessALetterKeyboard>("GuessALetterKeyboard");
			this.zallavanBubbleShooter.LetterGuessedEvent -= OnLetterGuessedEvent;
			
			// The outro handler is attached before closing, so the booster-activating state is
			// cleared only after the popup's outro ends.
			popup.OutroEndEvent += OnGuessALetterPopupOutroEvent;
			this.popupService.ClosePopup(popup);
		}

		private void OnGuessALetterPopupOutroEvent(IPopup popup)
		{
			popup.OutroEndEvent -= OnGuessALetterPopupOutroEvent;
			zallavanBubbleShooter.SetBoosterActivating(false);
		}

		// Wheel Popups
		
		protected virtual void OpenUseSpinPopup()
		{
			// Swapping is locked while this popup is open, and CloseUseSpinPopup unlocks it.
			ConfirmCancelPopup popup = this.popupService.GetPopup<ConfirmCancelPopup>("BuySpinComfirmPopup");
			popup.ConfirmEvent += UseSpinPopupConfirmClicked;
			popup.CancelEvent += CloseUseSpinPopup;

			this.popupService.OpenPopup(popup);
			this.zallavanBubbleShooter.bubbleShooter.bubbleQueue.LockSwapping();
		}

		protected virtual void UseSpinPopupConfirmClicked()
		{
			// With no stored Mega Spin left, confirm does nothing and the popup stays open.
			if (SaveService.instance.playerData.GetTrackedBoosterQuantity(TrackedBoosterType.Ingame_MegaSpin) > 0)
			{
				SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Ingame_MegaSpin, -1);
				CloseUseSpinPopup();
				OpenIAPWheelPopup();
			}
		}

		protected virtual void CloseUseSpinPopup()
		{
			ConfirmCancelPopup popup = this.popupService.GetPopup<ConfirmCancelPopup>("BuySpinComfirmPopup");
			popup.ConfirmEvent -= UseSpinPopupConfirmClicked;
			popup.CancelEvent -= CloseUseSpinPopup;

			this.popupService.ClosePopup(popup);
			this.zallavanBubbleShooter.bubbleShooter.bubbleQueue.UnlockSwapping();
		}

		public void OnDeeplinkToBuySpin()
		{
			OpenBuySpinPopup();
		}

		protected virtual void OpenBuySpinPopup()
		{
			// Swapping stays locked until confirm or cancel unlocks it.
			PurchaseConfirmationPopup popup = this.popupService.GetPopup<PurchaseConfirmationPopup>("BuySpinPopup");
			popup.ConfirmEvent += BuySpinPopupConfirmClicked;
			popup.CancelEvent += BuySpinPopupCancelClicked;
			popup.costLabel = TrackedBoosterTypeHelpers.GetBoosterCost(TrackedBoosterType.Ingame_MegaSpin).ToString();

			this.popupService.OpenPopup(popup);
			
			this.zallavanBubbleShooter.bubbleShooter.bubbleQueue.LockSwapping();
			Sony.Analytics.Basic_Event("buySpinPopup_opened");
		}

		protected virtual void BuySpinPopupConfirmClicked()
		{
			// Swapping is unlocked before either branch. A stored Mega Spin is used first;
			// otherwise coins are charged and purchase quantity − 1 extra spins are banked, as in
			// the other booster purchases.
			this.zallavanBubbleShooter.bubbleShooter.bubbleQueue.UnlockSwapping();
			if (SaveService.instance.playerData.GetTrackedBoosterQuantity(TrackedBoosterType.Ingame_MegaSpin) > 0)
			{
				SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Ingame_MegaSpin, -1);
				OpenIAPWheelPopup();
			}
			else
			{
				int cost = TrackedBoosterTypeHelpers.GetBoosterCost(TrackedBoosterType.Ingame_MegaSpin);
				int nextPurchaseQuantity = TrackedBoosterTypeHelpers.GetPurchaseQuantity(TrackedBoosterType.Ingame_MegaSpin);
				if (this.CanBuy(cost))
				{
					if (nextPurchaseQuantity - 1 > 0)
					{
						SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Ingame_MegaSpin, nextPurchaseQuantity - 1);
						SaveService.instance.Save();
					}

					this.saveService.playerData.SpendCoins(cost, "Spin Wheel", CoinEffector.WHEEL_SPIN);
					this.saveService.Save();
					this.CloseBuySpinPopup();
					this.OpenIAPWheelPopup();
			
					Sony.Analytics.SwrveNamedEvent("InGameWheelSpin_purchaseComplete");
					Sony.Analytics.Basic_Event("spinWheel_iap_purchaseComplete");
					Sony.Analytics.VirtualPurchase_Event("InGameWheelSpin", cost, this.levelIndex + 1);
				}
				else
				{
					OpenCurrencyStorePopup();
					Sony.Analytics.SwrveNamedEvent("InGameWheelSpin_purchaseAttempt");
					Sony.Analytics.Basic_Event("spinWheel_iap_purchaseAttempt");
				}
			}
		}

		protected virtual void BuySpinPopupCancelClicked()
		{
			this.zallavanBubbleShooter.bubbleShooter.bubbleQueue.UnlockSwapping();
			CloseBuySpinPopup();
		}

		protected virtual void CloseBuySpinPopup()
		{
			PurchaseConfirmationPopup popup = this.popupService.GetPopup<PurchaseConfirmationPopup>("BuySpinPopup");
			popup.ConfirmEvent -= BuySpinPopupConfirmClicked;
			popup.CancelEvent -= BuySpinPopupCancelClicked;

			this.popupService.ClosePopup(popup);
			Sony.Analytics.Basic_Event("buySpinPopup_closed");
		}

		protected virtual void OpenIntroWheelPopup()
		{
			// The target wedge is chosen before the wheel opens and is stored, so the booster
			// applied on close matches the wedge the wheel lands on.
			m_introTargetWedge = this.zallavanBubbleShooter.GenerateIapWheelTargetWedge();
			
			WheelPopup popup = this.popupService.GetPopup<WheelPopup>("WheelPopup");
			popup.ConfirmEvent += OnIntroWheelPopupSpinEnded;
			popup.gold = true;
			popup.LoadWheel(zallavanBubbleShooter.wheelRandomizer.iapWheelWedgeDatabase, m_introTargetWedge);

			this.popupService.OpenPopup(popup);
			
			Sony.Analytics.SwrveNamedEvent("IntroWheelSpin_open");
			Sony.Analytics.Basic_Event("introWheelSpin_open");
			
			// The spin voice-over plays only on level index 1, and only when the clip is assigned.
			if (this.levelIndex == 1)
			{
				if (VannaSpinVo)
				{
					int channelUsed;
					AudioManager.instance.PlaySoundEffect(VannaSpinVo, 1f, false, out channelUsed);
				}
			}
		}
		
		private void OnIntroWheelPopupSpinEnded()
		{
			this.IntroWheelDone(true);
		}
		
		private void IntroWheelDone(bool didSpinWheel)
		{
			// SpinEvent is raised before the popup closes. "Gameplay Started" is reported and the
			// intro marked done in either case.
			if (didSpinWheel)
			{
				SpinEvent?.Invoke();
				CloseIntroWheelPopup();
				Sony.Analytics.SwrveNamedEvent("IntroWheelSpin_close");
				Sony.Analytics.Basic_Event("introWheelSpin_closed");
			}

			Sony.Analytics.SwrveNamedEvent("Gameplay Started");
			this.zallavanBubbleShooter.isIntroSpinDone = true;
		}

		protected virtual void CloseIntroWheelPopup()
		{
			WheelWedgeData data = this.zallavanBubbleShooter.wheelRandomizer.iapWheelWedgeDatabase.wedgeData[m_introTargetWedge];
			// Intro spins activate the stored wedge's booster with the post-game bonus enabled,
			// tagged as an intro spin.
			this.zallavanBubbleShooter.boosterManager.ActivateWheelBooster(data.boosterType, true, SpinType.INTRO, levelIndex);

			WheelPopup popup = this.popupService.GetPopup<WheelPopup>("WheelPopup");
			popup.ConfirmEvent -= OnIntroWheelPopupSpinEnded;
			this.popupService.ClosePopup(popup);
		}



		/// <summary>
		/// Pauses the shooter; CloseSuperWheelPopup resumes it. FAST_SUPER_SPIN_ACTIVE above 0 uses
		/// WheelPopupFast and leaves the HUD and launcher popup visible; otherwise WheelPopup hides
		/// both until close. Swapping stays locked until the reward ends.
		/// </summary>
		protected virtual void OpenSuperWheelPopup()
		{
			this.bubbleShooter.Pause();
			int wedgetTargetIndex = this.zallavanBubbleShooter.GenerateSuperWheelTargetWedge();
			
			if (GameConstants.ints["FAST_SUPER_SPIN_ACTIVE"] > 0)
			{
				WheelPopupFast popup = this.popupService.GetPopup<WheelPopupFast>("WheelPopupFast");
				popup.ConfirmEvent += OnSuperWheelPopupSpinEnded;
				popup.RewardEndedEvent += OnSuperWheelPopupRewardEnded;
				popup.SpawnBoosterEvent += OnSpawnBoosterEvent;
				popup.gold = false;
				popup.LoadWheel(zallavanBubbleShooter.wheelRandomizer.superWheelWedgeDatabase, wedgetTargetIndex);
				this.popupService.OpenPopup(popup);
			}
			else
			{
				WheelPopup popup = this.popupService.GetPopup<WheelPopup>("WheelPopup");
				popup.ConfirmEvent += OnSuperWheelPopupSpinEnded;
				popup.RewardEndedEvent += OnSuperWheelPopupRewardEnded;
				popup.SpawnBoosterEvent += OnSpawnBoosterEvent;
				popup.gold = false;
				popup.LoadWheel(zallavanBubbleShooter.wheelRandomizer.superWheelWedgeDatabase, wedgetTargetIndex);
				this.popupService.OpenPopup(popup);
				this.gameplayHud.isOn = false;
				(this.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.GetComponentInChildren<AnimatorPopup>()).isOn = false;
			}
			
			Sony.Analytics.SwrveNamedEvent("SpinWheel_open");
			Sony.Analytics.Basic_Event("spinWheel_open");
			UserLevelStats.spinsUsed++;
			MissionManager.Instance.ReportUseSuper();
			this.zallavanBubbleShooter.bubbleShooter.bubbleQueue.swappingLocked = true;
			
			if (levelIndex == 1)
			{
				if (VannaFreeSpinVo)
				{
					if (notPlayed)
					{
						AudioManager.instance.PlaySoundEffect(VannaFreeSpinVo);
						notPlayed = false;
					}
				}
			}
		}

		protected virtual void OnSuperWheelPopupSpinEnded()
		{
			SpinEvent?.Invoke();
			CloseSuperWheelPopup();
			Sony.Analytics.SwrveNamedEvent("SpinWheel_closed");
			Sony.Analytics.Basic_Event("spinWheel_closed");
		}

		protected virtual void OnSuperWheelPopupRewardEnded(Vector3 pos)
		{
			// Must read the same constant value as OpenSuperWheelPopup, so the handler is removed
			// from the popup type that was actually opened.
			if (GameConstants.ints["FAST_SUPER_SPIN_ACTIVE"] > 0)
			{
				WheelPopupFast popup = this.popupService.GetPopup<WheelPopupFast>("WheelPopupFast");
				popup.RewardEndedEvent -= OnSuperWheelPopupRewardEnded;
			}
			else
			{
				WheelPopup popup = this.popupService.GetPopup<WheelPopup>("WheelPopup");
				popup.RewardEndedEvent -= OnSuperWheelPopupRewardEnded;
			}

			this.zallavanBubbleShooter.bubbleShooter.bubbleQueue.swappingLocked = false;
		}
		
		/// <summary>
		/// Swapping is locked again while the earned booster spawns. The fast wheel passes
		/// includePostGameBonus as true and the normal wheel as false.
		/// </summary>
		private void OnSpawnBoosterEvent()
		{
			this.zallavanBubbleShooter.bubbleShooter.bubbleQueue.swappingLocked = true;

			WheelWedgeData data;
			bool includePostGameBonus = false;
			
			if (GameConstants.ints["FAST_SUPER_SPIN_ACTIVE"] > 0)
			{
				WheelPopupFast popup = this.popupService.GetPopup<WheelPopupFast>("WheelPopupFast");
				data = popup.finalWedge;
				popup.SpawnBoosterEvent -= OnSpawnBoosterEvent;
				includePostGameBonus = true;
			}
			else
			{
				WheelPopup popup = this.popupService.GetPopup<WheelPopup>("WheelPopup");
				data = popup.finalWedge;
				popup.SpawnBoosterEvent -= OnSpawnBoosterEvent;
				includePostGameBonus = false;
			}

			this.zallavanBubbleShooter.boosterManager.ActivateWheelBooster(data.boosterType, includePostGameBonus, SpinType.EARNED, levelIndex);
		}

		/// <summary>
		/// The HUD and launcher popup are restored only on the normal-wheel path, because only that
		/// path hid them.
		/// </summary>
		protected virtual void CloseSuperWheelPopup()
		{
			if (GameConstants.ints["FAST_SUPER_SPIN_ACTIVE"] > 0)
			{
				WheelPopupFast popup = this.popupService.GetPopup<WheelPopupFast>("WheelPopupFast");
				popup.ConfirmEvent -= OnSuperWheelPopupSpinEnded;

				this.popupService.ClosePopup(popup);
			}
			else
			{
				WheelPopup popup = this.popupService.GetPopup<WheelPopup>("WheelPopup");
				popup.ConfirmEvent -= OnSuperWheelPopupSpinEnded;

				this.popupService.ClosePopup(popup);
				this.gameplayHud.isOn = true;
				(this.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.GetComponentInChildren<AnimatorPopup>()).isOn = true;
			}
			
			this.bubbleShooter.Resume();
		}
		
		/// <summary>
		/// Disables shooting and hides the HUD. Input returns 1 s after the popup's outro ends,
		/// through DelayedInputLock. The booster is activated when the reward ends, tagged as
		/// purchased, and that also unlocks swapping.
		/// </summary>
		protected virtual void OpenIAPWheelPopup()
		{
			UserLevelStats.spinsPurchased++;
			int wedgetTargetIndex = this.zallavanBubbleShooter.GenerateIapWheelTargetWedge();
			WheelPopup popup = this.popupService.GetPopup<WheelPopup>("WheelPopup");
			popup.ConfirmEvent += OnIAPWheelPopupSpinEnded;
			popup.RewardEndedEvent += OnIAPWheelPopupRewardEnded;
			popup.OutroEndEvent += OnOutroEndIAPWheelPopup;
			popup.gold = true;
			popup.LoadWheel(zallavanBubbleShooter.wheelRandomizer.iapWheelWedgeDatabase, wedgetTargetIndex);

			this.popupService.OpenPopup(popup);
			
			Sony.Analytics.SwrveNamedEvent("SpinWheelIAP_open");
			Sony.Analytics.Basic_Event("spinWheel_iap_open");
			UserLevelStats.spinsUsed++;
			this.zallavanBubbleShooter.bubbleShooter.inputEnabled = false;
			this.zallavanBubbleShooter.bubbleShooter.bubbleQueue.swappingLocked = true;
			this.gameplayHud.isOn = false;
			(this.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.GetComponentInChildren<AnimatorPopup>()).isOn = false;
			
			if (levelIndex == 1)
			{
				if (VannaFreeSpinVo)
				{
					if (notPlayed)
					{
						AudioManager.instance.PlaySoundEffect(VannaFreeSpinVo);
						notPlayed = false;
					}
				}
			}
		}

		protected virtual void OnIAPWheelPopupSpinEnded()
		{
			SpinEvent?.Invoke();
			CloseIAPWheelPopup();
			Sony.Analytics.SwrveNamedEvent("SpinWheelIAP_close");
			Sony.Analytics.Basic_Event("spinWheel_iap_closed");
		}

		protected virtual void OnIAPWheelPopupRewardEnded(Vector3 pos)
		{
			WheelPopup popup = this.popupService.GetPopup<WheelPopup>("WheelPopup");
			popup.RewardEndedEvent -= OnIAPWheelPopupRewardEnded;
			WheelWedgeData data = popup.finalWedge;
			this.zallavanBubbleShooter.boosterManager.ActivateWheelBooster(data.boosterType, false, SpinType.PURCHASED, levelIndex);

			this.zallavanBubbleShooter.bubbleShooter.bubbleQueue.swappingLocked = false;
		}

		protected virtual void CloseIAPWheelPopup()
		{
			WheelPopup popup = this.popupService.GetPopup<WheelPopup>("WheelPopup");
			popup.ConfirmEvent -= OnIAPWheelPopupSpinEnded;

			this.popupService.ClosePopup(popup);
			this.gameplayHud.isOn = true;
			(this.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.GetComponentInChildren<AnimatorPopup>()).isOn = true;
		}
		
		protected virtual void OnOutroEndIAPWheelPopup(IPopup popup)
		{
			popup.OutroEndEvent -= OnOutroEndIAPWheelPopup;
			StartCoroutine(DelayedInputLock());
		}

		protected IEnumerator DelayedInputLock()
		{
			yield return new WaitForSeconds(1f);
			this.zallavanBubbleShooter.bubbleShooter.inputEnabled = true;
		}

		// Connection Failed Popup
		
		protected virtual void OpenConnectionFailedPopup()
		{
			ConfirmPopup popup = this.popupService.GetPopup<ConfirmPopup>("ConnectionFailedPopup");
			popup.ConfirmEvent += OnConnectionFailedPopupConfirmClicked;

			this.popupService.OpenPopup(popup);
		}

		protected virtual void OnConnectionFailedPopupConfirmClicked()
		{
			this.CloseConnectionFailedPopup();
		}

		protected virtual void CloseConnectionFailedPopup()
		{
			ConfirmPopup popup = this.popupService.GetPopup<ConfirmPopup>("ConnectionFailedPopup");
			popup.ConfirmEvent -= OnConnectionFailedPopupConfirmClicked;

			this.popupService.ClosePopup(popup);
		}
		
		// Currency Store

		private void OpenCurrencyStorePopup ()
		{
			// A missing or not-ready purchase service shows the purchase-fail popup instead of a
			// store.
			if( purchaseService == null || purchaseService.isReady == false )
			{
				OpenPurchaseFailPopup();
				return;
			}

			// The "CONTROL" store-layout cohort uses ExpandingStorePopup; any other value uses
			// TempCurrencyStorePopup.
			if( GameConstants.strings["STORE_LAYOUT_COHORT"].Equals( "CONTROL" ))
			{
				ExpandingStorePopup.purchaseService = this.purchaseService;
				ExpandingStorePopup.Open();
			}
			else
			{
				TempCurrencyStorePopup.purchaseService = this.purchaseService;
				TempCurrencyStorePopup.Open();
			}
		}
		
		// Impulse IAP
		
		public void OnImpulsePurchaseClicked( string skuSuffix, GenericRewardGiftInfo[] rewards, int coinAmount = 0)
		{
			// Holds SecondChanceIAMLoop until a result popup closes. On success, coins are
			// credited and saved, then the single-coin success popup is shown for exactly one
			// reward with coins, and the multi-reward popup otherwise. An initiated status does
			// nothing, a cancel only reports, and any other status reports a failure and opens the
			// fail popup.
			m_isIAMDoneWaitingForOtherPopups = false;
			Sony.Analytics.SwrveNamedEvent("impulse_" + skuSuffix + "_purchaseAttempt_map");
			Sony.Analytics.Store_Event(Sony.StoreType.COINS,
				Sony.StoreEffector.PURCHASE_ATTEMPT,
				"map",
				coinAmount,
				skuSuffix);

			Action<TransactionInfo> callback = (transactionInfo) => {
				switch( transactionInfo.status)
				{
					case TransactionStatus.Successful:
						Sony.Analytics.SwrveNamedEvent("impulse_" + skuSuffix + "_purchaseComplete_map");
						Sony.Analytics.Store_Event(Sony.StoreType.COINS,
							Sony.StoreEffector.PURCHASE_COMPLETE,
							"map",
							coinAmount,
							skuSuffix);
						
						saveService.playerData.PurchaseCoins(coinAmount, "Impulse IAP - " + skuSuffix, CoinEffector.IMPULSE_IAP);

						saveService.Save();
						if ( coinAmount > 0 && rewards.Length == 1)
						{
							OpenPurchaseSuccessPopup( coinAmount );
						}
						else
						{
							OpenMultiRewardPopup(rewards);
						}
		
						break;

					case TransactionStatus.Initiated:
						break;

					case TransactionStatus.Cancelled:
						Sony.Analytics.SwrveNamedEvent("impulse_" + skuSuffix + "_purchaseCancelled_map");
						Sony.Analytics.Store_Event(Sony.StoreType.COINS,
							Sony.StoreEffector.PURCHASE_CANCEL,
							"map",
							coinAmount,
							skuSuffix);
						break;

					default: // error case
						Sony.Analytics.SwrveNamedEvent("impulse_" + skuSuffix + "_purchaseFailed_map");
						Sony.Analytics.Store_Event(Sony.StoreType.COINS,
							Sony.StoreEffector.PURCHASE_FAIL,
							"map",
							coinAmount,
							skuSuffix);
						OpenPurchaseFailPopup();
						break;
				}
			};

			purchaseService.Purchase(skuSuffix, callback);
        }

		public void OpenPurchaseSuccessPopup(int coinAmount)
		{	
			// Subscribes to the static close event so that closing the popup releases the IAM wait
			// flag.
			PurchaseSuccessfulPopup.OnCloseEvent += PurchaseSuccessfulPopup_OnCloseEvent;
			PurchaseSuccessfulPopup.Open(coinAmount, false, GenericRewardType.COINS, TrackedBoosterType.None);
		}

		protected void OpenPurchaseFailPopup()
		{
			ConfirmPopup popup = this.popupService.GetPopup<ConfirmPopup>("PurchaseFailPopup");
			popup.ConfirmEvent += OnPurchaseFailPopupConfirmClicked;

			this.popupService.OpenPopup(popup);
		}

		private void OnPurchaseFailPopupConfirmClicked()
		{
			this.ClosePurchaseFailPopup();
			// Closing the fail popup releases the wait in SecondChanceIAMLoop.
			m_isIAMDoneWaitingForOtherPopups = true;
		}

		private void ClosePurchaseFailPopup()
		{
			ConfirmPopup popup = PopupService.instance.GetPopup<ConfirmPopup>("PurchaseFailPopup");
			popup.ConfirmEvent -= OnPurchaseFailPopupConfirmClicked;

			PopupService.instance.ClosePopup(popup);
		}
		
		public void OpenMultiRewardPopup( GenericRewardGiftInfo [] rewardList )
		{
			MultiRewardPopup popup = this.popupService.GetPopup<MultiRewardPopup>("MultiRewardPopup");
			popup.ConfirmEvent += OnMultiRewardPopupConfirmClick;

			popup.Init(rewardList);

			this.popupService.OpenPopup(popup);
		}

		private void OnMultiRewardPopupConfirmClick()
		{
			CloseMultiRewardPopup();
		}

		private void CloseMultiRewardPopup()
		{
			MultiRewardPopup popup = this.popupService.GetPopup<MultiRewardPopup>("MultiRewardPopup");
			popup.ConfirmEvent -= OnMultiRewardPopupConfirmClick;

			this.popupService.ClosePopup(popup);
			// The flag is released after the popup is closed.
			m_isIAMDoneWaitingForOtherPopups = true;
		}
		
		// Win Popup

		protected virtual void OpenWinPopup()
		{
			// Resets the share label and button for this win, and is added with QueuePopup rather
			// than OpenPopup.
			WinPopup popup = this.GetWinPopup();
			popup.ConfirmEvent += OnWinPopupConfirmClicked;
			popup.CancelEvent += OnWinPopupCancelClicked;
			popup.ShareClickEvent += OnWinPopupShareClicked;
			popup.FacebookClickEvent += OnWinPopupFacebookButtonClicked;
			popup.RetryClickEvent += OnWinPopupReplayClicked;
			popup.levelIndex = this.levelIndex;
			popup.starCount = this.bubbleShooter.stars;
			popup.score = this.bubbleShooter.score;
			popup.socialService = this.socialService;
			popup.shareText = "SHARE";
			popup.shareButton.interactable = true;

			this.popupService.QueuePopup(popup);
			
			Sony.Analytics.SwrveNamedEvent("LevelSummary_prompt");
			Sony.Analytics.Basic_Event("levelSummary_prompt");
		}

		protected virtual void OnWinPopupReplayClicked()
		{			
			Sony.Analytics.SwrveNamedEvent("WinRetry_button");
			Sony.Analytics.Basic_Event("winPrompt_retry_btn");
			
			// The win is recorded with retry set to true before the replay starts.
			UserLevelStats.FinishTracking(LevelOutcome.WON, true);
			
			this.CloseWinPopup();
			this.Replay();
		}

		protected void OnWinPopupFacebookButtonClicked()
		{
			if (this.isTesting)
			{
				return;
			}
			
			// Without a connection, the no-connection popup opens instead of the Facebook flow.
			if (!InternetChecker.hasConnection)
			{
				OpenNoConnectionPopup();
				return;
			}
			
			FacebookPopup.skipReloadThisTime = true;
			FacebookPopup.currentLocation = "gameWinPopup";
			FacebookPopup.OnFacebookButtonClicked();
		}

		private void OnWinPopupLoginResult(bool success)
		{
			WinPopup popup = this.GetWinPopup();
			popup.interactable = true;
			if (!success)
			{
				this.OpenConnectionFailedPopup();
			}
		}
		
		protected virtual void OnWinPopupConfirmClicked()
		{
			Sony.Analytics.SwrveNamedEvent("winPrompt_continue_button");
			Sony.Analytics.Basic_Event("winPrompt_continue_button");
			
			this.CloseWinPopup();
			this.GoToWorldMap();
		}
		
		protected virtual void OnWinPopupCancelClicked()
		{
			Sony.Analytics.SwrveNamedEvent("winPrompt_cancel_button");
			Sony.Analytics.Basic_Event("winPrompt_cancel_button");
			this.CloseWinPopup();
			this.GoToWorldMap();
		}
		
		protected void OnWinPopupShareClicked()
		{
			if (this.isTesting)
			{
				return;
			}

			// Does nothing in testing mode. The result handler updates the share button.
			this.socialService.ShareScore(this.bubbleShooter.score, this.levelIndex, this.OnShareScoreResult);
			Sony.Analytics.SwrveNamedEvent("fb_btn_share");
			Sony.Analytics.Basic_Event("fb_btn_share");
		}
		
		private void OnWinPopupShareLoginResult(bool success)
		{
			WinPopup popup = this.GetWinPopup();
			popup.interactable = true;
			if (success)
			{
				this.OnWinPopupShareClicked();
			}
			else
			{
				this.OpenConnectionFailedPopup();
			}
		}

		private void OnShareScoreResult(bool success)
		{
			WinPopup popup = this.GetWinPopup();
			popup.interactable = true;
			// A successful share shows "SHARED" and disables the button; a failed one keeps
			// "SHARE" enabled for another try.
			popup.shareText = (success) ? "SHARED" : "SHARE";
			popup.shareButton.interactable = !success;
		}

		protected virtual void CloseWinPopup()
		{
			WinPopup popup = this.GetWinPopup();
			popup.ConfirmEvent -= OnWinPopupConfirmClicked;
			popup.CancelEvent -= OnWinPopupCancelClicked;
			popup.ShareClickEvent -= OnWinPopupShareClicked;
			popup.FacebookClickEvent -= OnWinPopupFacebookButtonClicked;
			popup.RetryClickEvent -= OnWinPopupReplayClicked;

			this.popupService.ClosePopup(popup);
		}
		
		// No Connection Popup
		
		private void OnNoConnectionEvent()
		{
			OpenNoConnectionPopup();
		}
		
		private void OpenNoConnectionPopup()
		{
			ConfirmPopup popup = this.popupService.GetPopup<ConfirmPopup>("NoConnectionPopup");
			popup.ConfirmEvent += OnNoConnectionPopupConfirmClicked;
			this.popupService.OpenPopup(popup);
		}

		private void OnNoConnectionPopupConfirmClicked()
		{
			this.CloseNoConnectionPopup();
		}

		private void CloseNoConnectionPopup()
		{
			ConfirmPopup popup = this.popupService.GetPopup<ConfirmPopup>("NoConnectionPopup");
			popup.ConfirmEvent -= OnNoConnectionPopupConfirmClicked;
			this.popupService.ClosePopup(popup);
		}
		
		// Buy Hearts Popup
		
		private void OpenBuyHeartsPopup()
		{
			// Shows the current lives and the heart timer's seconds left when it opens.
			BuyHeartsPopup popup = this.popupService.GetPopup<BuyHeartsPopup>("BuyHeartsPopup");
			popup.ConfirmEvent += OnBuyHeartsPopupConfirmClicked;
			popup.CancelEvent += OnBuyHeartsPopupCancelClicked;
			popup.OnAskFriendsButtonClicked += OnBuyHeartsAskFriendsClicked;
			popup.currentLives = this.saveService.playerData.life;
			popup.timeLeftOnHeart = this.heartTimer.timeLeftInSecs;
			this.popupService.OpenPopup(popup);
		}

		private void OnBuyHeartsPopupConfirmClicked()
		{
			var price = GameConstants.ints["HEART_COST"];
			// Unlike CanBuy, there is no testing bypass here. Paying refills lives to HEART_LIMIT
			// rather than adding one.
			if (this.saveService.playerData.GetCoins() >= price)
			{
				this.saveService.playerData.SpendCoins(price, "Buy Hearts", CoinEffector.BUY_LIVES);
				this.saveService.playerData.life = GameConstants.ints["HEART_LIMIT"];
				this.saveService.Save();
				this.CloseBuyHeartsPopup();
			}
			else
			{
				OpenCurrencyStorePopup();
			}
		}
		
		private void OnBuyHeartsPopupCancelClicked()
		{
			CloseBuyHeartsPopup();
		}
		
		private void OnBuyHeartsAskFriendsClicked()
		{
			// A player who is not logged in gets the Facebook popup and the hearts popup closes; a
			// logged-in player goes to the ask-friends popup.
			if (!this.socialService.isLoggedIn)
			{
				CloseBuyHeartsPopup();
				FacebookPopup.Open("gameAskFriendsForHeart");
			}
			else
			{
				this.OpenAskFriendsPopup();
			}
		}
		
		private void OnBuyHeartsPopupFacebookLoginResult(bool success)
		{
			BuyHeartsPopup popup = this.popupService.activePopup as BuyHeartsPopup;
			popup.interactable = true;
			popup.askFriendsButtonText.text = "ASK FRIENDS";
			if (success)
			{
				DebugLogger.Log("Login Successful");
			}
			else
			{
				DebugLogger.Log("Login Failed");
				this.OpenConnectionFailedPopup();
			}
		}
		
		private void CloseBuyHeartsPopup()
		{
			BuyHeartsPopup popup = this.popupService.GetPopup<BuyHeartsPopup>("BuyHeartsPopup");
			popup.ConfirmEvent -= OnBuyHeartsPopupConfirmClicked;
			popup.CancelEvent -= OnBuyHeartsPopupCancelClicked;
			popup.OnAskFriendsButtonClicked -= OnBuyHeartsAskFriendsClicked;

			this.popupService.ClosePopup(popup);
		}
		
		// Ask Friend Popup
		
		private void OpenAskFriendsPopup()
		{
			ConfirmCancelPopup popup = this.popupService.GetPopup<ConfirmCancelPopup>("AskFriendsPopup");
			popup.ConfirmEvent += OnAskFriendsConfirmClicked;
			popup.CancelEvent += OnAskFriendsCancelClicked;
			this.popupService.OpenPopup(popup);
		}

		private void OnAskFriendsConfirmClicked()
		{
			this.socialService.RequestLives(this.OnRequestLivesResult);
		}

		private void OnRequestLivesResult(bool success)
		{
		    // The ask-friends popup closes whatever the result; the request-sent popup follows
		    // only on success.
		    CloseAskFriendsPopup();
			if (success)
			{
				this.OpenRequestSentPopup();
			}
		}
		
		private void OnAskFriendsCancelClicked()
		{
			CloseAskFriendsPopup();
		}

		private void CloseAskFriendsPopup()
		{
			ConfirmCancelPopup popup = this.popupService.GetPopup<ConfirmCancelPopup>("AskFriendsPopup");
			popup.ConfirmEvent -= OnAskFriendsConfirmClicked;
			popup.CancelEvent -= OnAskFriendsCancelClicked;
			this.popupService.ClosePopup(popup);
		}
		
		// Request Sent Popup
		
		private void OpenRequestSentPopup()
		{
			ConfirmPopup popup = this.popupService.GetPopup<ConfirmPopup>("RequestSentPopup");
			popup.ConfirmEvent += OnRequestSentConfirmClicked;
			this.popupService.OpenPopup(popup);
		}

		private void CloseRequestSentPopup()
		{
			ConfirmPopup popup = this.popupService.GetPopup<ConfirmPopup>("RequestSentPopup");
			popup.ConfirmEvent -= OnRequestSentConfirmClicked;
			this.popupService.ClosePopup(popup);
		}

		private void OnRequestSentConfirmClicked()
		{
			CloseRequestSentPopup();
		}

		private void OnApplicationFocus(bool hasFocus)
		{
			// Focus loss and app pause both go through DoPauseBecauseAppLoseFocus, so one trip
			// away can arrive twice. didDeductLife keeps that from costing two hearts.
			this.DoPauseBecauseAppLoseFocus(!hasFocus);
		}
		
		private void OnApplicationPause(bool paused)
		{
			this.DoPauseBecauseAppLoseFocus(paused);
		}

		/// <summary>
		/// Testing mode and a missing shooter are ignored. On return, the pause popup opens if no
		/// popup is active and the game is neither won nor lost. Lives are only touched after a
		/// move, before game over, and when lives are limited.
		/// </summary>
		private void DoPauseBecauseAppLoseFocus(bool paused)
		{
			if (this.isTesting)
			{
				return;
			}
			
			if (this.bubbleShooter == null)
			{
				return;
			}

			if (!paused && this.popupService.activePopup == null && this.zallavanBubbleShooter.bubbleShooter.IsGameWon() == false && this.zallavanBubbleShooter.bubbleShooter.IsGameLost() == false)
			{
				this.OpenPausePopup();
			}

			if (!this.bubbleShooter.didMakeAMove || this.bubbleShooter.isGameOver)
			{
				return;
			}

			if (UnlimitedLivesChecker.Instance.HasUnlimitedLives == false)
			{
				if (paused)
				{
					// One heart is taken when leaving and flagged. For example, 5 lives become 4
					// on leaving and return to 5 on coming back, and the value is saved each time.
					if (this.saveService.playerData.life > 0 && this.zallavanBubbleShooter.bubbleShooter.didMakeAMove && !didDeductLife)
					{
						Sony.Analytics.Hearts_Event(HeartsEffector.APP_CLOSED, 1);
						saveService.playerData.life--;
						didDeductLife = true;
					}
				}
				else
				{
					if (didDeductLife)
					{
						Sony.Analytics.Hearts_Event(HeartsEffector.APP_RESUMED, 1);
						
						saveService.playerData.life++;
						didDeductLife = false;
					}
				}

				saveService.Save();
			}
		}

		/// <summary>
		/// True while a heart taken on leaving the app has not yet been given back on return.
		/// </summary>
		private bool didDeductLife;
	}
}
