/*
 * Runs the daily prize wheel popup: it builds the wheel's wedges from a database, picks a weighted
 * target wedge, spins the wheel with a coroutine until that wedge rests under the pointer, then
 * grants the wedge's reward and schedules the next free spin. Open wires the buttons and fills in
 * the pack prices, Close unwires them, and the popup intro, outro and Update hooks gate input and
 * restore audio. A free spin is offered when the saved next spin time has passed. Otherwise the
 * wheel is gold, and each spin uses a banked golden spin or buys one with coins. Coin pack
 * purchases add golden spins to the stock and then lock further pack purchases for a short time.
 */
using System;
using System.Collections;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
	/**
	 * This class represents the Daily Gift Wheel.
	 */
	public class DailyWheelPopup : ClosePopup
	{
		/// <summary>
		/// Seconds that pack purchases stay locked after a pack is bought; Update counts this down.
		/// </summary>
		private const float GOLDEN_SPIN_PURCHASE_PACK_DELAY = 2f;

		[UnityEngine.SerializeField] private DailyWheelWedgeDatabase m_dailyGiftWheelDatabase;
		[UnityEngine.SerializeField] private Animator m_transitionAnimator;

		[UnityEngine.SerializeField] private UnityEngine.UI.Button spinButton;
		[UnityEngine.SerializeField] private UnityEngine.UI.Button spinButtonGold;

		[UnityEngine.SerializeField] private Text spinPriceGold;

		[UnityEngine.SerializeField] private GameObject background;
		[UnityEngine.SerializeField] private GameObject backgroundGold;

		[UnityEngine.SerializeField] private GameObject arrow;
		[UnityEngine.SerializeField] private GameObject arrowGold;

		/// <summary>
		/// Gold state from the last time the wheel was shown or turned; TurnOverTheWheel compares
		/// it with isGold to decide whether to play the flip animation.
		/// </summary>
		private bool wasGold;
		/// <summary>
		/// True when this spin uses the gold quantities and weights; set by Open and again after
		/// each prize is granted.
		/// </summary>
		private bool isGold;

		[HeaderAttribute("Control Points for the Cubic Bezier Curve")]
		//Front half of curve
		[SerializeField] private Vector2 controlPoint1;

		//End half of curve
		[SerializeField] private Vector2 controlPoint2;
        /// <summary>
        /// Maps normalized spin time (0 to 1) to the fraction of totalAngle turned so far; the
        /// wheel stops on the chosen wedge only when the curve ends at 1.
        /// </summary>
        public AnimationCurve curve; //Curve for rotation

		/// <summary>
		/// Remaining lock time in seconds, read only while PackPurchasesAreLocked is true.
		/// </summary>
		private float m_packPurchasesTimer;
		/// <summary>
		/// Whole turns added before the final offset to the target wedge, so every spin makes at
		/// least this many turns.
		/// </summary>
		[SerializeField] private int numberOfRevolutions = 5;
		[SerializeField] private float spinDuration = 4.5f;
		//View Transforms
		[SpaceAttribute(10)]
		[SerializeField] private Transform wheel;
		[SerializeField] private Transform wheelMarker;
		[SerializeField] private UnityEngine.UI.Image wedgeArt;

		[SerializeField] private GameObject m_wheelWedgePrefab;

		/// <summary>
		/// Starts empty, so the first UnloadWedges call destroys nothing.
		/// </summary>
		UnityEngine.GameObject[] m_loadedWedges = new UnityEngine.GameObject[0];

		[UnityEngine.SerializeField] private UnityEngine.AudioClip wheelTickSfx;
		[UnityEngine.SerializeField] private UnityEngine.AudioClip clapSfx; private UnityEngine.AudioClip defaultBgm;
		/// <summary>
		/// Handle of the looping clap sound, kept so OnOutroStart can stop it.
		/// </summary>
		private int? clapSfxId;
		[UnityEngine.SerializeField] private UnityEngine.AudioClip spinSfx;
		[UnityEngine.SerializeField] private UnityEngine.AudioClip prizeStingerSfx;

		[UnityEngine.SerializeField] private BoosterDatabase m_boosterDatabase;
		public GameObject activePurchaseCover;
		/// <summary>
		/// Index into the wedge database chosen by the weighted roll; SpinRoutine aims at it and
		/// DailyGiftWheelPopupDone pays it out.
		/// </summary>
		private int m_targetWedge;
		private string purchaseLocation = "map";
		public int targetWedge { get { return m_targetWedge; } }
        /// <summary>
        /// Looks up the purchase service in the scene on first use and caches it; it stays null if
        /// none exists, which OpenCurrencyStorePopup checks.
        /// </summary>
        public ZALLAVANPurchaseService purchaseService
        {
            get
            {
                if (m_purchaseService == null)
                {
                    m_purchaseService = FindObjectOfType<ZALLAVANPurchaseService>();
                }
                return m_purchaseService;
            }
        }

        #region GOLDEN_SPIN_PURCHASE
        [SerializeField] private GameObject m_singleButtonEmptyTopGameObject;
		[SerializeField] private Text m_singleButtonPriceText;

		[SerializeField] private Text m_groupButton1PriceText;
		[SerializeField] private Text m_groupButton1BonusText;
		[SerializeField] private Text m_groupButton1NumberOfSpinsText;
		[SerializeField] private UnityEngine.UI.Button m_group1Button;

		[SerializeField] private Text m_groupButton2PriceText;
		[SerializeField] private Text m_groupButton2BonusText;
		[SerializeField] private Text m_groupButton2NumberOfSpinsText;
		[SerializeField] private UnityEngine.UI.Button m_group2Button;

		private ZALLAVANPurchaseService m_purchaseService;
        /// <summary>
        /// Wedge index under the pointer, derived from the wheel's z rotation on each spin frame
        /// and used for tick sounds.
        /// </summary>
        public int currentSegmentIndex { get; private set; }
		private bool m_packPurchasesAreLocked;
        
        private bool PackPurchasesAreLocked
        {
            get { return m_packPurchasesAreLocked; }
            set 
            {
                m_packPurchasesAreLocked = value;
            }
        }
        #endregion GOLDEN_SPIN_PURCHASE

        /// <summary>
        /// Minimum seconds between tick sounds, so a fast wheel plays at most about ten ticks per
        /// second.
        /// </summary>
        private float minTickInterval = 0.1f;
		/// <summary>
		/// Handle of the running spin, so Spin can stop it before starting another.
		/// </summary>
		private Coroutine spinCoroutine;
		private int lastSegmentTick;
		private float lastTickTime;
		/// <summary>
		/// Set true only when the intro ends, and false on a spin click or at outro start, so each
		/// showing accepts one spin click.
		/// </summary>
		private bool spinEnabled;
		private float? touchStartTime;
		private Vector3? touchStartPos;
		private bool cheatSpinActivated;

		/// <summary>
		/// forceGold shows the gold wheel even when a free spin is due. isGold is true while the
		/// saved next spin time is still ahead of server time.
		/// </summary>
		public void Open(bool forceGold = false)
		{
            activePurchaseCover.SetActive(false);
            purchaseLocation = "map";
            this.wasGold = this.isGold;
            this.isGold = SaveService.instance.playerData.nextDailySpin > ServerTime.GetNetworkTimeOffset() || forceGold;
            m_transitionAnimator.SetBool("Spin", false);
			m_transitionAnimator.SetBool("Gold", isGold);

			// Each listener added here has a matching removal in Close, so an open and close pair
			// leaves no handlers behind.
			this.CloseEvent += this.Close;

			this.spinButton.onClick.AddListener(OnSpinClicked);
			this.spinButtonGold.onClick.AddListener(OnSpinClicked);

			this.m_group1Button.onClick.AddListener(OnGroup1ButtonClicked);
			this.m_group2Button.onClick.AddListener(OnGroup2ButtonClicked);

			// Refreshes the golden spin count before the prices are shown.
			UpdateGoldenSpinQuantity();
			m_singleButtonPriceText.text = (GameConstants.ints["DAILYSPIN_SINGLE_BUTTON_COST"]).ToString();

			m_groupButton1PriceText.text = (GameConstants.ints["DAILYSPIN_GROUPBUTTON1_COST"]).ToString();
			// Localized templates receive the configured bonus or spin count as their format
			// argument.
			m_groupButton1BonusText.text = string.Format(QuameVio.Frameworks.Localization.Localization.GetText("DailyGoldSpinPackBonus001 - Text"), (GameConstants.ints["DAILYSPIN_GROUPBUTTON1_BONUSAMOUNT"]));
            m_groupButton1NumberOfSpinsText.text = string.Format(QuameVio.Frameworks.Localization.Localization.GetText("DailyGoldSpinPack001 - Text"), (GameConstants.ints["DAILYSPIN_GROUPBUTTON1_AMOUNT"]));

			m_groupButton2PriceText.text = (GameConstants.ints["DAILYSPIN_GROUPBUTTON2_COST"]).ToString();
			m_groupButton2BonusText.text = string.Format(QuameVio.Frameworks.Localization.Localization.GetText("DailyGoldSpinPackBonus002 - Text"), (GameConstants.ints["DAILYSPIN_GROUPBUTTON2_BONUSAMOUNT"]));
            m_groupButton2NumberOfSpinsText.text = string.Format(QuameVio.Frameworks.Localization.Localization.GetText("DailyGoldSpinPack002 - Text"), (GameConstants.ints["DAILYSPIN_GROUPBUTTON2_AMOUNT"]));

			// The wedges are built after isGold is set, because LoadWheel picks the gold or
			// regular quantities from it.
			LoadWheel();


			PopupService.instance.StackPopup(this);

		}
		/// <summary>
		/// Undoes the subscriptions made in Open, then asks the popup service to close this popup.
		/// </summary>
		public void Close()
		{
			this.CloseEvent -= this.Close;

            this.spinButton.onClick.RemoveListener(OnSpinClicked);
            this.spinButtonGold.onClick.RemoveListener(OnSpinClicked);

			this.m_group1Button.onClick.RemoveListener(OnGroup1ButtonClicked);
			this.m_group2Button.onClick.RemoveListener(OnGroup2ButtonClicked);

			PopupService.instance.ClosePopup(this);
		}

		public void OpenPester()
		{
		}
		public void ConfirmPester()
		{
		}
		public void ClosePester()
		{
		}

		/// <summary>
		/// Rebuilds one wedge object per database entry under the wheel transform. With 8 entries
		/// each wedge spans 45 degrees and wedge i is turned to -45*i degrees, which is the layout
		/// SpinRoutine's angle math relies on.
		/// </summary>
		public void LoadWheel()
		{
			// Destroys the previous wedges so a reload does not stack duplicates.
			UnloadWedges();

			float maxGoldQuantity = 0f;
			DailyWheelWedgeData[] wedgeData = this.m_dailyGiftWheelDatabase.wedgeData;
			this.m_loadedWedges = new UnityEngine.GameObject[wedgeData.Length];
			for (int i = 0; i < wedgeData.Length; ++i)
			{
				DailyWheelWedgeData data = wedgeData[i];
				GameObject obj = Instantiate(this.m_wheelWedgePrefab);
				UnityEngine.UI.Image image = obj.GetComponent<Image>();
				image.sprite = data.texture;
				// Passing false keeps the prefab's local layout instead of preserving its world
				// position under the new parent.
				obj.transform.SetParent(this.wheel, false);

				var wedgeAngleSize = (360f / wedgeData.Length) * -1;
                var pointerOffsetAngle = 0;
				float angle = (i * wedgeAngleSize) - pointerOffsetAngle;
				var wedgeComponent = obj.GetComponent<DailyWheelWedge>();
				// Rainbow wedges swap the normal visual for the rainbow one; both text fields are
				// still filled below.
				if (data.rainbow)
				{
					wedgeComponent.normalParent.SetActive(false);
					wedgeComponent.rainbowParent.SetActive(true);
				}

				wedgeComponent.SetBooster(data.rewardType);
				if (this.isGold)
				{
					// Unlimited heart rewards are stored in hours and shown in minutes, so a
					// quantity of 0.5 displays as "30m".
					if (wedgeComponent.reward == GenericRewardType.UNLIMITED_HEART_HOURS)
					{
						wedgeComponent.normalText.text = string.Empty + (data.goldQuantity * 60) + "m";
						wedgeComponent.rainbowText.text = string.Empty + (data.goldQuantity * 60) + "m";
					}
					else
					{
						wedgeComponent.normalText.text = string.Empty + data.goldQuantity;
						wedgeComponent.rainbowText.text = string.Empty + data.goldQuantity;
					}
					// Tracks the largest gold quantity seen in the loop.
					if(maxGoldQuantity < data.goldQuantity)
					{
						maxGoldQuantity = data.goldQuantity;
					}
				}
				else
				{
					if (wedgeComponent.reward == GenericRewardType.UNLIMITED_HEART_HOURS)
					{
						wedgeComponent.normalText.text = string.Empty + (data.regQuantity * 60) + "m";
						wedgeComponent.rainbowText.text = string.Empty + (data.regQuantity * 60) + "m";
					}
					else
					{
						wedgeComponent.normalText.text = string.Empty + data.regQuantity;
						wedgeComponent.rainbowText.text = string.Empty + data.regQuantity;
					}
				}
				obj.transform.localEulerAngles = new Vector3(0, 0, angle);

				m_loadedWedges[i] = obj;
			}
		}
		private void UnloadWedges()
		{
			for (int i = 0; i < m_loadedWedges.Length; ++i)
			{
				GameObject.Destroy(m_loadedWedges[i]);
			}
		}

		/// <summary>
		/// Grants the reward of m_targetWedge, using the gold or regular quantity and analytics
		/// spin type. It then resets the free spin timer and recomputes isGold. Called from
		/// PrizeSequence after the wheel stops.
		/// </summary>
		private void DailyGiftWheelPopupDone()
		{
			DailyWheelWedgeData targetWedgeData = this.m_dailyGiftWheelDatabase.wedgeData[m_targetWedge];

            float targetRewardQuantity = targetWedgeData.regQuantity;
            SpinType spinType = SpinType.MAP;
            if (this.isGold)
			{
                targetRewardQuantity = targetWedgeData.goldQuantity;
                spinType = SpinType.MAP_PAID;
			}

            switch (targetWedgeData.rewardType)
			{
                // Coin rewards are shown and counted in freeCoinsReceived; the fractional part of
                // the quantity is truncated by the int casts.
                case GenericRewardType.COINS:
                    PurchaseSuccessfulPopup.Open((int)targetRewardQuantity, true, targetWedgeData.rewardType, TrackedBoosterType.None);
                    SaveService.instance.playerData.freeCoinsReceived += (int)targetRewardQuantity;

                    Sony.Analytics.Spin_Event(spinType, -1, targetWedgeData.rewardType.ToString(), (int)targetRewardQuantity);
                    break;
                // The popup shows minutes (hours times 60), while the lives checker receives the
                // raw hour value.
                case GenericRewardType.UNLIMITED_HEART_HOURS:

                    PurchaseSuccessfulPopup.Open((int)(targetRewardQuantity * 60), true, targetWedgeData.rewardType, TrackedBoosterType.None);
                    UnlimitedLivesChecker.Instance.AddUnlimitedHeartsTime(targetRewardQuantity);

                    Sony.Analytics.Spin_Event(spinType, -1, targetWedgeData.rewardType.ToString(), (int)targetRewardQuantity);
					break;
                case GenericRewardType.PLUS_BUBBLE_BOOSTER:
                    PurchaseSuccessfulPopup.Open((int)targetRewardQuantity, true, targetWedgeData.rewardType, TrackedBoosterType.None);
                    SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Pregame_PlusBubbles, (int)targetRewardQuantity);

                    Sony.Analytics.Spin_Event(spinType, -1, targetWedgeData.rewardType.ToString(), (int)targetRewardQuantity);
                    break;
                case GenericRewardType.PREMIUM_SPIN_BOOSTER:
                    PurchaseSuccessfulPopup.Open((int)targetRewardQuantity, true, targetWedgeData.rewardType, TrackedBoosterType.None);
                    SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Pregame_MegaSpin, (int)targetRewardQuantity);

                    Sony.Analytics.Spin_Event(spinType, -1, targetWedgeData.rewardType.ToString(), (int)targetRewardQuantity);
                    break;
                case GenericRewardType.SPELL_CHECKER_BOOSTER:
                    PurchaseSuccessfulPopup.Open((int)targetRewardQuantity, true, targetWedgeData.rewardType, TrackedBoosterType.None);
                    SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Pregame_SpellCheck, (int)targetRewardQuantity);

                    Sony.Analytics.Spin_Event(spinType, -1, targetWedgeData.rewardType.ToString(), (int)targetRewardQuantity);
                    break;
                case GenericRewardType.IN_GAME_MEGA_SPIN:
                    PurchaseSuccessfulPopup.Open((int)targetRewardQuantity, true, targetWedgeData.rewardType, TrackedBoosterType.None);
                    SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Ingame_MegaSpin, (int)targetRewardQuantity);

                    Sony.Analytics.Spin_Event(spinType, -1, targetWedgeData.rewardType.ToString(), (int)targetRewardQuantity);
                    break;
                case GenericRewardType.IN_GAME_SOLVE:
                    PurchaseSuccessfulPopup.Open((int)targetRewardQuantity, true, targetWedgeData.rewardType, TrackedBoosterType.None);
                    SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Ingame_Solve, (int)targetRewardQuantity);

                    Sony.Analytics.Spin_Event(spinType, -1, targetWedgeData.rewardType.ToString(), (int)targetRewardQuantity);
                    break;
                case GenericRewardType.IN_GAME_VOWEL:
                    PurchaseSuccessfulPopup.Open((int)targetRewardQuantity, true, targetWedgeData.rewardType, TrackedBoosterType.None);
                    SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Ingame_Vowel, (int)targetRewardQuantity);

                    Sony.Analytics.Spin_Event(spinType, -1, targetWedgeData.rewardType.ToString(), (int)targetRewardQuantity);
                    break;
                //GOLDEN SPIN
                case GenericRewardType.GOLDEN_SPINS:
                    PurchaseSuccessfulPopup.Open((int)targetRewardQuantity, true, targetWedgeData.rewardType, TrackedBoosterType.None);
                    SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Golden_Spins, (int)targetRewardQuantity);

                    Sony.Analytics.Spin_Event(spinType, -1, targetWedgeData.rewardType.ToString(), (int)targetRewardQuantity);
                    break;
                // Reward types without a case are logged and not granted, but the next spin timer
                // below still advances.
                default:
                    Debug.LogError(this.GetType() + "::DailyGiftWheelPopupDone() - Reward type is not supported yet - " + targetWedgeData.rewardType);
                    break;
            }

			purchaseLocation = "map-postDaily";

			// Each completed spin, gold or free, moves the next free spin to one day after the
			// current server time.
			SaveService.instance.playerData.nextDailySpin = ServerTime.GetNetworkTimeOffset().AddDays(1);
			SaveService.instance.playerData.hasSeenDailySpin = false;
			SaveService.instance.Save();
			this.wasGold = this.isGold;
			// Because nextDailySpin is now a day ahead, this evaluates to true, so the next spin
			// in this session uses the gold wheel.
			this.isGold = SaveService.instance.playerData.nextDailySpin > ServerTime.GetNetworkTimeOffset();
		}

		/// <summary>
		/// Builds one weight per wedge from the gold or regular column and lets WheelRandomizer
		/// pick an index, which becomes the target wedge.
		/// </summary>
		private int GenerateDailyGiftWheelTargetWedge()
		{
			float[] weights = new float[this.m_dailyGiftWheelDatabase.wedgeData.Length];
			for (int i = 0; i < this.m_dailyGiftWheelDatabase.wedgeData.Length; ++i)
			{
				if (isGold)
				{
					weights[i] = this.m_dailyGiftWheelDatabase.wedgeData[i].goldWeight;
				}
				else
				{
					weights[i] = this.m_dailyGiftWheelDatabase.wedgeData[i].regWeight;
				}
			}

			return WheelRandomizer.RollBooster(weights);
		}
        /// <summary>
        /// Entry for both spin buttons. The spinEnabled check and reset block repeat clicks during
        /// a spin.
        /// </summary>
        private void OnSpinClicked()
        {
			if(!spinEnabled)
			{
				return;
			}
			spinEnabled = false;
            if (isGold)
            {
                int goldenSpins = SaveService.instance.playerData.GetTrackedBoosterQuantity(TrackedBoosterType.Golden_Spins);
                // A banked golden spin is spent before spinning; with none banked, a single golden
                // spin is bought with coins and spun at once.
                if (goldenSpins > 0)
                {
                    SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Golden_Spins, -1);
                    UpdateGoldenSpinQuantity();
                    ActuallySpin();
                }
                else
                {
                    BuyGoldenSpin(GoldenSpinPackEnum.Single, true);
                }
            }
            else
            {
                // Free spins cost nothing and only report analytics before spinning.
                Sony.Analytics.SwrveNamedEvent("wheelspin_free", null);
                Sony.Analytics.Basic_Event("dailySpin_free");
                ActuallySpin();
            }
        }



        

		#region GOLDEN_SPIN_PURCHASE

		/// <summary>
		/// Freebie is a granted spin, Single is one spin bought to use now, and Group1 and Group2
		/// are coin packs added to the stock.
		/// </summary>
		private enum GoldenSpinPackEnum
		{
			Freebie,
			Single,
			Group1,
			Group2
		}

		private void OnGroup1ButtonClicked()
		{
			BuyGoldenSpin(GoldenSpinPackEnum.Group1, false);
		}
		private void OnGroup2ButtonClicked()
		{
			BuyGoldenSpin(GoldenSpinPackEnum.Group2, false);
		}

		/// <summary>
		/// Called when a free golden spin is redeemed elsewhere; it spins right away with no coin
		/// cost.
		/// </summary>
		public void OnFreeGoldenSpinRedeemed()
		{
			//Redeemed from Freebies Page
			BuyGoldenSpin(GoldenSpinPackEnum.Freebie, true);
		}

		/// <summary>
		/// Charges coins for the chosen pack and adds golden spins. With spinNowIsSinglePack it
		/// also spins at once; otherwise it starts the pack purchase lock. If coins fall short, the
		/// store or a failure popup opens instead.
		/// </summary>
		private void BuyGoldenSpin(GoldenSpinPackEnum whichOne, bool spinNowIsSinglePack)
		{
			if (whichOne == GoldenSpinPackEnum.Freebie)
			{
				//Granted via Redeem of Freebie
				//Proceed to spin

				Sony.Analytics.SwrveNamedEvent("goldenSpin_freebie_used", null);
				Sony.Analytics.Basic_Event("goldenSpin_freebie_used");

				ActuallySpin();

				return;
			}
			else if (!spinNowIsSinglePack && PackPurchasesAreLocked)
			{
				return;
			}

			int cost = 1500;
			int purchaseQty = 1;
			CoinEffector effector = CoinEffector.GOLDEN_SPIN;
			string sku = "GoldenSpin";

			switch (whichOne)
			{
				case GoldenSpinPackEnum.Single:
					cost = TrackedBoosterTypeHelpers.GetBoosterCost(TrackedBoosterType.Golden_Spins);
					purchaseQty = TrackedBoosterTypeHelpers.GetPurchaseQuantity(TrackedBoosterType.Golden_Spins);
					effector = CoinEffector.GOLDEN_SPIN;
					sku = "GoldenSpin";
					break;
				case GoldenSpinPackEnum.Group1:
					cost = GameConstants.ints["DAILYSPIN_GROUPBUTTON1_COST"];
					// A pack grants its base amount plus its bonus, so an amount of 10 with a
					// bonus of 2 adds 12 golden spins.
					purchaseQty = GameConstants.ints["DAILYSPIN_GROUPBUTTON1_AMOUNT"] + GameConstants.ints["DAILYSPIN_GROUPBUTTON1_BONUSAMOUNT"];
					effector = CoinEffector.GOLDEN_SPIN_PACK_1;
					sku = "GoldenSpinPack1";
					break;
				case GoldenSpinPackEnum.Group2:
					cost = GameConstants.ints["DAILYSPIN_GROUPBUTTON2_COST"];
					purchaseQty = GameConstants.ints["DAILYSPIN_GROUPBUTTON2_AMOUNT"] + GameConstants.ints["DAILYSPIN_GROUPBUTTON2_BONUSAMOUNT"];
					effector = CoinEffector.GOLDEN_SPIN_PACK_2;
					sku = "GoldenSpinPack2";
					break;
			}

			if (SaveService.instance.playerData.GetCoins() >= cost)
			{
				// When spinning now, one of the bought spins is used right away, so only the rest
				// are banked: a purchase quantity of 3 banks 2, and a quantity of 1 banks none.
				if (spinNowIsSinglePack)
				{
					if ((purchaseQty - 1) > 0)
					{
						SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Golden_Spins, (purchaseQty - 1));
					}
				}
				else
				{
					SaveService.instance.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Golden_Spins, purchaseQty);
				}

				SaveService.instance.playerData.SpendCoins(cost, sku, effector);
				// The spins and the coin spend are saved together before the analytics events and
				// the spin.
				SaveService.instance.Save();

				Sony.Analytics.SwrveNamedEvent(sku + "_purchaseComplete", null);
				Sony.Analytics.Basic_Event(sku + "_iap_purchaseComplete");
				Sony.Analytics.VirtualPurchase_Event(
														sku,
														cost,
														SaveService.instance.playerData.highestLevelCompletedIndex
													);

				if (spinNowIsSinglePack)
				{
					ActuallySpin();
				}
				else
				{
					// Arms the lock so repeated taps do not buy the pack twice; Update releases it
					// after the delay.
					m_packPurchasesTimer = GOLDEN_SPIN_PURCHASE_PACK_DELAY;
					PackPurchasesAreLocked = true;
				}

				UpdateGoldenSpinQuantity();
			}
			else
			{
				//there's not enough coins to do purchase the pack

				OpenCurrencyStorePopup();

				Sony.Analytics.SwrveNamedEvent(sku + "_purchaseAttempt", null);
				Sony.Analytics.Basic_Event(sku + "_iap_purchaseAttempt");
			}
		}

		/// <summary>
		/// Falls back to the failure popup when no purchase service exists or it is not ready.
		/// Otherwise the STORE_LAYOUT_COHORT constant chooses which store popup opens.
		/// </summary>
		private void OpenCurrencyStorePopup()
		{
			if (purchaseService == null || !purchaseService.isReady)
			{
				OpenPurchaseFailPopup();
				return;
			}

			if (GameConstants.strings["STORE_LAYOUT_COHORT"].Equals("CONTROL"))
			{
				ExpandingStorePopup.purchaseService = purchaseService;
				ExpandingStorePopup.Open();
			}
			else
			{
				TempCurrencyStorePopup.purchaseService = purchaseService;
				TempCurrencyStorePopup.Open();
			}
		}

		protected void OpenPurchaseFailPopup()
		{
			// Subscribes to the confirm event; ClosePurchaseFailPopup removes the same handler so
			// repeated failures do not stack handlers.
			ConfirmPopup purchaseFailPopup = PopupService.instance.GetPopup<ConfirmPopup>("PurchaseFailPopup");
			purchaseFailPopup.ConfirmEvent += OnPurchaseFailPopupConfirmClicked;

			PopupService.instance.OpenPopup(purchaseFailPopup);
		}

		void OnPurchaseFailPopupConfirmClicked()
		{
			ClosePurchaseFailPopup();
		}

		void ClosePurchaseFailPopup()
		{
			ConfirmPopup purchaseFailPopup = PopupService.instance.GetPopup<ConfirmPopup>("PurchaseFailPopup");
			purchaseFailPopup.ConfirmEvent -= OnPurchaseFailPopupConfirmClicked;
			PopupService.instance.ClosePopup(purchaseFailPopup);
		}
		#endregion GOLDEN_SPIN_PURCHASE
		/// <summary>
		/// Locks the purchase and close buttons for the spin; SpinRoutine turns them back on after
		/// the prize.
		/// </summary>
		public void ActuallySpin()
		{
			// Casino spin animation
			this.m_group1Button.interactable = false;
			this.m_group2Button.interactable = false;
			this.closeButton.interactable = false;
			m_transitionAnimator.SetBool("Spin", true);
			// The target must be chosen before Spin, because SpinRoutine reads m_targetWedge to
			// compute the total rotation.
			m_targetWedge = GenerateDailyGiftWheelTargetWedge();
			Spin(); //Real Spin animation
			this.spinButton.gameObject.SetActive(false);
			this.spinButtonGold.gameObject.SetActive(false);
		}

		public void ChangeWheelValues()
		{
			LoadWheel();
		}

		/// <summary>
		/// Saves the current background music so OnOutroEnd can restore it after the spin mutes it.
		/// It also shows the art of the current m_targetWedge, which is wedge 0 before any spin.
		/// </summary>
		protected override void OnIntroStart()
		{
			base.OnIntroStart();
			this.defaultBgm = AudioManager.instance.ActiveBGM.clip;
			DailyWheelWedgeData targetWedgeData = this.m_dailyGiftWheelDatabase.wedgeData[m_targetWedge];
			Sprite texture = targetWedgeData.texture;
			if (texture && this.wedgeArt != null)
			{
				this.wedgeArt.sprite = texture;
			}

			StartCoroutine(TurnOverTheWheel());
		}
		protected override void OnIntroEnd()
		{
			base.OnIntroEnd();
			this.spinEnabled = true;
			cheatSpinActivated = false;
		}
		/// <summary>
		/// Sets Turn only when the gold state changed since the wheel was last shown, so the flip
		/// animation plays just on a free/gold switch.
		/// </summary>
		protected IEnumerator TurnOverTheWheel()
		{
			m_transitionAnimator.SetBool("Spin", false);
			m_transitionAnimator.SetBool("Turn", (!(this.wasGold == this.isGold)));
			m_transitionAnimator.SetBool("Gold", isGold);

			this.wasGold = this.isGold;
			yield return new WaitForSeconds(1.0f);
		}

		/// <summary>
		/// Blocks further spin clicks and stops the looping clap started in SpinRoutine.
		/// </summary>
		protected override void OnOutroStart()
		{
			base.OnOutroStart();
			this.spinEnabled = false;
			if (this.clapSfxId != null)
			{
				AudioManager.instance.StopSoundEffect(this.clapSfxId.Value);
			}
		}
		/// <summary>
		/// Resets the wheel to zero rotation so the next showing starts from wedge 0. It also
		/// restarts the saved music at full channel volume.
		/// </summary>
		protected override void OnOutroEnd()
		{
			base.OnOutroEnd();

			this.wheel.localRotation = Quaternion.Euler(0, 0, 0.0f);
			UpdateWheelMarker(false); //Dont do SFX since we just status quo set

			BackgroundSetup.stopMusic = false;
			AudioManager.instance.PlayBackgroundMusic(this.defaultBgm, 1f);
			AudioManager.instance.SetChannelVolume(0, 1f);
		}

        #region GOLDEN_SPIN_PURCHASE
        /// <summary>
        /// Shows the banked golden spin count; the empty overlay on the single button is shown only
        /// when the count is zero.
        /// </summary>
        private void UpdateGoldenSpinQuantity()
        {
            int goldenSpins = SaveService.instance.playerData.GetTrackedBoosterQuantity(TrackedBoosterType.Golden_Spins);
            spinPriceGold.text = goldenSpins.ToString();

            if (goldenSpins > 0)
            {
                this.m_singleButtonEmptyTopGameObject.SetActive(false);
            }
            else
            {
                this.m_singleButtonEmptyTopGameObject.SetActive(true);
            }
        }
        #endregion GOLDEN_SPIN_PURCHASE

        // Invoked when clicked
        private void Spin()
        {
            // Reports the spin to the mission system. Any running spin coroutine is stopped first,
            // so only one routine drives the wheel.
            MissionManager.Instance.ReportUseSuper();
            
            if (this.spinCoroutine != null)
				this.StopCoroutine(this.spinCoroutine);

			this.spinCoroutine = this.StartCoroutine(this.SpinRoutine());
		}

		/// <summary>
		/// Turns the wheel so the target wedge ends under the pointer. With 8 wedges (45 degrees
		/// each), 5 revolutions and target 3, totalAngle is 1800 - 135 = 1665. The final angle of
		/// -1665 is 135 modulo 360, which maps to index 3 and cancels wedge 3's -135 degree
		/// placement.
		/// </summary>
		private IEnumerator SpinRoutine()
		{
			float segmentArcLength = 360.0f / m_dailyGiftWheelDatabase.wedgeData.Length;
			float totalAngle = numberOfRevolutions * 360.0f - m_targetWedge * segmentArcLength;
			float elapsedTime = 0.0f;
			float t = 0.0f;

			// Waits one frame so the click that started the spin is not also read as a skip click
			// by GetMouseButtonDown below.
			yield return null;
			SaveService.instance.playerData.shouldPesterForGoldDaily = false;
			if (this.clapSfx)
			{
				int sfxId;
				if (AudioManager.instance.PlaySoundEffect(clapSfx, 1f, true, out sfxId))
				{
					this.clapSfxId = sfxId;
				}
			}

			// Background music stays stopped until OnOutroEnd plays the saved track again.
			AudioManager.instance.StopBackgroundMusic();

			int? spinSFXId = null;
			if (this.spinSfx)
			{
				int sfxId;
				if (AudioManager.instance.PlaySoundEffect(spinSfx, out sfxId))
				{
					spinSFXId = sfxId;
				}
			}

			// Segment index from the rotation: a z of 134.6 rounds up to 135, and 135 / 45 gives
			// index 3, wrapped by the wedge count.
			this.currentSegmentIndex = (int)(((Mathf.CeilToInt(wheel.localRotation.eulerAngles.z)) / segmentArcLength) % m_dailyGiftWheelDatabase.wedgeData.Length);
			this.lastSegmentTick = this.currentSegmentIndex;
			float timeScaleModifier = 1.0f;

			while (elapsedTime <= spinDuration)
			{
				// Unscaled time keeps the spin running at normal speed even when Time.timeScale is
				// changed or zero.
				elapsedTime += Time.unscaledDeltaTime * timeScaleModifier;
				if (Input.GetMouseButtonDown(0))
				{
					if (this.spinSfx)
					{
						AudioManager.instance.StopSoundEffect(spinSFXId.Value);
					}

					// A click skips ahead: elapsedTime jumps to the end, so this frame draws the
					// final pose and the loop ends on the next pass.
					elapsedTime = spinDuration; //Skip the wheel spinning
				}

				t = Mathf.Clamp01(elapsedTime / spinDuration);
				float angle = -curve.Evaluate(t) * totalAngle;
				wheel.localRotation = Quaternion.Euler(0, 0, angle);
				UpdateWheelMarker(true);
				this.currentSegmentIndex = (int)(((Mathf.CeilToInt(wheel.localRotation.eulerAngles.z)) / segmentArcLength) % m_dailyGiftWheelDatabase.wedgeData.Length);
				DailyWheelWedgeData selectedWedge = m_dailyGiftWheelDatabase.wedgeData[currentSegmentIndex];
				yield return null;
			}

			// Waits for the prize to be granted before the buttons are enabled again.
			yield return StartCoroutine(PrizeSequence());

			this.m_group1Button.interactable = true;
			this.m_group2Button.interactable = true;
			this.closeButton.interactable = true;
		}

		/// <summary>
		/// Plays the stinger, blocks popup input for 0.7 real seconds, then grants the prize and
		/// restores input.
		/// </summary>
		private IEnumerator PrizeSequence()
		{
			if (this.prizeStingerSfx)
			{
				AudioManager.instance.PlaySoundEffect(this.prizeStingerSfx);
			}

			this.interactable = false;

			yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(0.7f));

			DailyGiftWheelPopupDone();

			this.interactable = true;
		}

		/// <summary>
		/// withSfx false updates the marker silently, as in OnOutroEnd. A tick plays only when the
		/// segment index has changed and at least minTickInterval has passed since the last tick.
		/// </summary>
		private void UpdateWheelMarker(bool withSfx = true)
		{
			float currentRotation = wheel.localRotation.eulerAngles.z;
			currentRotation %= m_dailyGiftWheelDatabase.wedgeData.Length;
			wheelMarker.rotation = Quaternion.Euler(0, 0, currentRotation);

			if (withSfx && lastSegmentTick != currentSegmentIndex && Time.realtimeSinceStartup - lastTickTime >= this.minTickInterval)
			{
				if (wheelTickSfx)
				{
					AudioManager.instance.PlaySoundEffect(wheelTickSfx);
				}

				lastSegmentTick = currentSegmentIndex;
				lastTickTime = Time.realtimeSinceStartup;
			}
		}

		/// <summary>
		/// Returns (1-t)^2*0 + 2(1-t)t*P1 + t^2*P2, so the curve starts at 0 and ends at P2; with
		/// P1 = P2 = 1 and t = 0.5 the result is 0.5 + 0.25 = 0.75.
		/// </summary>
		private float CubicBezier(float P1, float P2, float t)
		{
			float B0 = ((1f - t) * (1f - t) * (0));
			float B1 = (2 * (1f - t) * (t) * (P1));
			float B2 = ((t) * (t) * P2);

			return B0 + B1 + B2;
		}

		/// <summary>
		/// Applies CubicBezier to x and y separately, with the origin as the start point.
		/// </summary>
		private Vector2 CubicInterpolate(Vector2 P1, Vector2 P2, float t)
		{
			return new Vector2(CubicBezier(P1.x, P2.x, t), CubicBezier(P1.y, P2.y, t));
		}


		private float CubicInterpolateY(Vector2 P1, Vector2 P2, float t)
		{
			Vector2 cubicPosition = new Vector2(CubicBezier(P1.x, P2.x, t), CubicBezier(P1.y, P2.y, t));
			return cubicPosition.y;
		}

		protected override void Hide()
		{
		}

		protected override void Show()
		{
		}
		/// <summary>
		/// Counts the pack lock down with scaled frame time, and only while the popup is shown and
		/// not transitioning, so the lock pauses during transitions.
		/// </summary>
		protected override void Update()
		{
			base.Update();

			if (isOn && !this.isTransitioningIn && !this.isTransitioningOut)
			{
                if (this.PackPurchasesAreLocked)
				{
					m_packPurchasesTimer -= Time.deltaTime;

					if (m_packPurchasesTimer <= 0)
					{
                        this.PackPurchasesAreLocked = false;
					}
				}
			}
		}

		/// <summary>
		/// Text for the time until the next free spin. It uses the hour, minute and second parts of
		/// the remainder, so 5h 12m gives "5H 12M" and 40m 5s gives "40M 5S". A zero or past time
		/// gives an empty string.
		/// </summary>
		public static string TimeTillNextDaily()
		{
			TimeSpan remainder = SaveService.instance.playerData.nextDailySpin - ServerTime.GetNetworkTimeOffset();

			// The Hours part runs from 0 to 23 and leaves out whole days.
			if (remainder.Hours > 0F)
			{ // Show hours/minutes if > 1hr remaining
				return (string.Empty) + remainder.Hours + "H " + remainder.Minutes + "M";
			}
			else if (remainder.Minutes > 0F || remainder.Seconds > 0F)
			{ // Show minutes/seconds if < 1hr remaining
				return (string.Empty) + remainder.Minutes + "M " + remainder.Seconds + "S";
			}

			return string.Empty;
		}
	}
}
