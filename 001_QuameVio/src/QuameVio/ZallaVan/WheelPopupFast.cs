/*
 * Runs a prize-wheel popup. LoadWheel has to come first: it creates one rotated wedge per database
 * entry and stores the target index that the intro reads. OnIntroStart resolves the prize,
 * swapping a plus3 result for a weighted draw from the special wedges, prepares art, text, music
 * and the fly-to target, then starts the spin at once. SpinRoutine times the spin on unscaled
 * time, raises SpawnBoosterEvent once after showBooster seconds and hands off to PrizeSequence,
 * which records the wedge, raises ConfirmEvent and launches the fly-to whose arrival raises
 * RewardEndedEvent. OnOutroEnd resets the wheel and destroys the wedges. Presses, releases and
 * swipes on the wheel collider can request a spin.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
	public class WheelPopupFast : AnimatorPopup
	{
		public bool gold;

        [SerializeField]
		private Button spinButton;
		public CircleCollider2D touchCollider;

		[Header("Control Points for the Cubic Bezier Curve")]
        [SerializeField]
		private Vector2 controlPoint1;
        [SerializeField]
		private Vector2 controlPoint2;
		public AnimationCurve curve;

		[SerializeField]
		private int numberOfRevolutions = 5;
		[SerializeField]
		private float spinDuration = 1f;
		[SerializeField]
		private float showBooster = 1f;
		[SerializeField]
		private string wheelFxIsOnParameter = "On";

		[Space(10)]
        [SerializeField]
		private Transform wheel;
        [SerializeField]
		private Transform wedgeParent;
        [SerializeField]
		private Transform wheelMarker;

        [SerializeField]
		private ZallaVanLocalizer wheelLabel;

		// Wedge Reveal Popup

        [SerializeField]
		private VannaShooter vanna;
        [SerializeField]
		private Image wedgeArt;
        [SerializeField]
		private ZallaVanLocalizer wedgeTitle;
        [SerializeField]
		private ZallaVanLocalizer wedgeDescription;

        [SerializeField]
		private GameObject m_wheelWedgePrefab;

        [SerializeField]
		private AnimatorPopup blueScrimPopup;

        [SerializeField]
		private WheelConfirmPopup m_prizeDescriptionPopup;

        [SerializeField]
		private Animator wheelNatureAnimator;
        [SerializeField]
		private Animator wheelFxAnimator;

        [SerializeField]
		private AudioClip wheelTickSfx;
        [SerializeField]
		private AudioClip clapSfx;
		/// <summary>
		/// Id of the clap sound started in SpinRoutine, kept so OnOutroStart can stop it; null if
		/// it never started.
		/// </summary>
		private int? clapSfxId;
        [SerializeField]
		private float curveIntensity = 5f;
        [SerializeField]
		private AudioClip startSequenceBgm;
        [SerializeField]
		private AudioClip spinSfx;
        [SerializeField]
		private AudioClip prizeStingerSfx;

        [SerializeField]
		private BoosterDatabase m_boosterDatabase;
		/// <summary>
		/// Least real time, in seconds, between two wheel tick sounds.
		/// </summary>
		private float minTickInterval = 0.1f;

		[SerializeField]
		private FlyToThenEffect flyTo;
        [SerializeField]
		private Transform specialBubbleTarget;
        [SerializeField]
		private Transform queueBubblesTarget;
		private int m_targetWedge;
		/// <summary>
		/// Prize actually awarded; for a plus3 target this is the special wedge drawn in
		/// OnIntroStart, not the entry at targetWedge.
		/// </summary>
		public WheelWedgeData finalWedge;
		private WheelWedgeDatabase m_wheelWedgeDatabase;
		/// <summary>
		/// Wedge objects created by LoadWheel and destroyed by UnloadWedges when the outro ends.
		/// </summary>
		private GameObject[] m_loadedWedges;

		public event System.Action ConfirmEvent;
		public event System.Action<Vector3> RewardEndedEvent;
		public event System.Action SpawnBoosterEvent;

		// State
        public int targetWedge
		{
			get
			{
				return m_targetWedge;
			}
		}

        public int currentSegmentIndex { get; private set; }
		/// <summary>
		/// Running spin, stopped before a new one starts so only one SpinRoutine drives the timing.
		/// </summary>
		private Coroutine spinCoroutine;
		private int lastSegmentTick;
		private float lastTickTime;
		private bool spinEnabled;
		/// <summary>
		/// Set on press and read on release; while null the swipe test in OnMouseUp is skipped.
		/// </summary>
		private float? touchStartTime;
		private Vector3? touchStartPos;
		private bool cheatSpinActivated;
		/// <summary>
		/// Whether the current press began over touchCollider; a tap spins only if both press and
		/// release hit the wheel.
		/// </summary>
		private bool didTouchWheelOnMouseDown;

		protected virtual void OnEnable()
		{
            if (spinButton) spinButton.onClick.AddListener(OnSpinClicked);

            if (m_prizeDescriptionPopup)
            {
                m_prizeDescriptionPopup.CloseEvent += OnConfirmButtonClicked;
            }

            if (flyTo) flyTo.gameObject.SetActive(false);
		}

		protected virtual void OnDisable()
		{
            if (spinButton) spinButton.onClick.RemoveListener(OnSpinClicked);

            if (m_prizeDescriptionPopup)
            {
                m_prizeDescriptionPopup.CloseEvent -= OnConfirmButtonClicked;
            }
		}

		/// <summary>
		/// OnIntroStart and SpinRoutine read the database and target index stored here, so this has
		/// to run before the intro starts.
		/// </summary>
		public void LoadWheel(WheelWedgeDatabase wheelWedgeDatabase, int targetWedge)
		{
			LogIt.Jones("FYI - Hack to force bankrupt to never show up is active.");
			
			// Indices 0 and 12 are redrawn at random until the target is neither.
			if (targetWedge == 0 || targetWedge == 12)
			{
				LogIt.Jones("**** Bankrupt has been picked. Force it to something else.  HACK is NOW RUNNING!");
				int i = 100;
                while (i > 0 && (targetWedge == 0 || targetWedge == 12))
				{
					targetWedge = Random.Range(0, wheelWedgeDatabase.wedgeData.Length);
				}
			}
			m_targetWedge = targetWedge;

			m_wheelWedgeDatabase = wheelWedgeDatabase;

			var wedges = wheelWedgeDatabase.wedgeData;
			m_loadedWedges = new GameObject[wedges.Length];

			for (var i = 0; i < wedges.Length; i++)
			{
				var wedge = wedges[i];
				
				var wheelWedge = GameObject.Instantiate(m_wheelWedgePrefab) as GameObject;
				var wheelWedgeImage = wheelWedge.GetComponent<Image>();
				wheelWedgeImage.sprite = wedge.texture;
				wheelWedge.transform.SetParent(wedgeParent, false);

				// Each wedge is turned clockwise by a whole-degree step; with 12 entries the step
				// is -30, so wedge 3 sits at -90 degrees.
				var segmentSize = (360 / wedges.Length) * -1;
				var wedgeRot = i * segmentSize;
				wheelWedge.transform.localEulerAngles = new Vector3(0, 0, wedgeRot);

				m_loadedWedges[i] = wheelWedge;
			}
		}

		private void UnloadWedges()
		{
			for (var i = 0; i < m_loadedWedges.Length; i++)
			{
				Destroy(m_loadedWedges[i]);
			}
		}

		private void OnConfirmButtonClicked()
		{
			if (ConfirmEvent != null)
			{
				ConfirmEvent();
			}
		}

		// Spin Control Logic
		private void OnSpinClicked()
		{
            // Requests are ignored while spinEnabled is false; Spin clears it, so a running spin
            // cannot be restarted through this path.
            if (!spinEnabled) { return; }

            spinButton.gameObject.SetActive(false);
			Spin();
		}

		// Animation Events
		protected override void OnIntroStart()
		{
			base.OnIntroStart();

			// Set wheel type
			wheelNatureAnimator.SetBool("Gold", gold);
            // Normal is set to the opposite of Gold, so exactly one of the two is true.
            wheelNatureAnimator.SetBool("Normal", !gold);

            m_prizeDescriptionPopup.isOn = false;
			blueScrimPopup.isOn = true;

            spinButton.gameObject.SetActive(true);
            spinButton.animator.SetTrigger("Normal");

			// Get Target Booster
			finalWedge = m_wheelWedgeDatabase.wedgeData[m_targetWedge];
			// A plus3 result is replaced by a weighted draw over specialWedgeData, each entry
			// weighted by its weightIndex.
			if (finalWedge.boosterType == BoosterType.plus3)
			{
				WeightedRaffle<WheelWedgeData> raffle = new WeightedRaffle<WheelWedgeData>();

				for (var i = 0; i < m_wheelWedgeDatabase.specialWedgeData.Length; i++)
				{
					raffle.Add(m_wheelWedgeDatabase.specialWedgeData[i], m_wheelWedgeDatabase.specialWedgeData[i].weightIndex );
				}
				finalWedge = raffle.Roll();
			}

			wedgeArt.sprite = finalWedge.texture;

			BoosterInfo boosterInfo = m_boosterDatabase.GetBoosterInfo(finalWedge.boosterType);

			// The listed plus types fly visibly to queueBubblesTarget; any other type flies to
			// specialBubbleTarget with its image hidden.
			if (finalWedge.boosterType == BoosterType.plus2 || finalWedge.boosterType == BoosterType.plus4 || finalWedge.boosterType == BoosterType.plus5 || finalWedge.boosterType == BoosterType.plus6 || finalWedge.boosterType == BoosterType.plus7 || finalWedge.boosterType == BoosterType.plus8 || finalWedge.boosterType == BoosterType.plus9 || finalWedge.boosterType == BoosterType.plus10)
			{
				flyTo.flyToPosition = queueBubblesTarget.position;
				flyTo.GetComponent<Image>().enabled = true;
			}
			else 
			{
				flyTo.GetComponent<Image>().enabled = false;
				flyTo.flyToPosition = specialBubbleTarget.position;
			}
			flyTo.GetComponent<Image>().sprite = boosterInfo.boosterImage;

			wedgeTitle.id = boosterInfo.nameId;
			wedgeDescription.id = boosterInfo.descriptionId;

			if (startSequenceBgm)
			{
				BackgroundSetup.stopMusic = true;
				AudioManager.instance.PlayBackgroundMusic(startSequenceBgm);
			}

			wheelLabel.id = "Wheel Spin - Default Header";

			// The spin begins as soon as the intro starts, without waiting for a tap.
			Spin();
		}

		protected override void OnIntroEnd()
		{
			base.OnIntroEnd();

            cheatSpinActivated = false;
		}

		protected override void OnOutroStart()
		{
			base.OnOutroStart();

			m_prizeDescriptionPopup.isOn = false;
			blueScrimPopup.isOn = false;

			if (clapSfxId != null)
			{
				AudioManager.instance.StopSoundEffect(clapSfxId.Value);
			}

			if (BackgroundSetup.backgroundMusic)
			{
				BackgroundSetup.stopMusic = false;
				AudioManager.instance.PlayBackgroundMusic(BackgroundSetup.backgroundMusic, BackgroundSetup.backgroundMusigVolume);
			}

			AudioManager.instance.SetChannelVolume(0, 1f);
		}

		protected override void OnOutroEnd()
		{
			base.OnOutroEnd();

			// Rotation and wedges are reset so the next LoadWheel starts from a bare wheel; the
			// marker is moved without a tick sound.
			wheel.localRotation = Quaternion.Euler(0, 0, 0);
			UnloadWedges();

			UpdateWheelMarker(false);
		}

		// Spin Wheel Routine
		private void Spin()
		{
            // spinEnabled is cleared first so taps and swipes during the spin do nothing.
            spinEnabled = false;
			wheelNatureAnimator.SetBool("Spin", true);

            if (spinCoroutine != null) { StopCoroutine(spinCoroutine); }
			spinCoroutine = StartCoroutine(SpinRoutine());
		}

		private IEnumerator SpinRoutine()
		{			
			// With 12 wedges each arc is 30 degrees.
			var segmentArcLength = 360f / m_wheelWedgeDatabase.wedgeData.Length;
			var totalAngle = (numberOfRevolutions * 360) - (m_targetWedge * segmentArcLength);

			var elapsedTime = 0f;
			var t = 0f;

			int tempId;

            if (clapSfx && AudioManager.instance.PlaySoundEffect(clapSfx, out tempId))
			{
				clapSfxId = tempId;
			}

			AudioManager.instance.StopBackgroundMusic();

			int? spinSFXId = null;

			int tempId2;

			if (spinSfx && AudioManager.instance.PlaySoundEffect(spinSfx, out tempId2))
			{
				spinSFXId = tempId2;
			}

            // Segment under the current rotation: at 95 degrees with 30-degree arcs, ceil 95 / 30
            // = 3.17, mod 12, truncated to 3.
            currentSegmentIndex = (int)(Mathf.CeilToInt(wheel.localRotation.eulerAngles.z) / segmentArcLength % m_wheelWedgeDatabase.wedgeData.Length);
			lastSegmentTick = currentSegmentIndex;
			var timeScaleModifier = 1f;
			var startedPrizeSequence = false;

			// Expected outcome is the booster to be shown at a specific point in time and
			// we calculate the garanteed minimum speed to achieve this
			if (spinDuration < (showBooster))
			{
				// Overwrites the serialized spinDuration so the loop outlasts showBooster and the
				// booster event fires; showBooster 1.5 with spinDuration 1 gives 1.6.
				spinDuration = showBooster + 0.1f;
			}

			// Time is unscaled, so the spin length ignores Time.timeScale; the modifier stays 1
			// here.
			do
			{
				// increment the time elapsed since the last time check
				elapsedTime += Time.unscaledDeltaTime * timeScaleModifier;

				// startedPrizeSequence makes SpawnBoosterEvent fire once per spin.
				if (elapsedTime > showBooster && !startedPrizeSequence)
				{
					startedPrizeSequence = true;
					if (SpawnBoosterEvent != null)
					{
						SpawnBoosterEvent();
					}
				}

				yield return null;

			} while (elapsedTime < spinDuration);

			// The Spin bool is cleared only after PrizeSequence returns, which is right after it
			// starts the fly-to, not when the fly-to arrives.
			yield return StartCoroutine(PrizeSequence());

			wheelNatureAnimator.SetBool("Spin", false);

		}

		/// <summary>
		/// Target the wedge, and display the reward sequence, including the flyTo for the booster to the board.
		/// </summary>
		private IEnumerator PrizeSequence()
		{
			if (prizeStingerSfx)
			{
				AudioManager.instance.PlaySoundEffect(prizeStingerSfx);
			}

			wheelFxAnimator.SetBool(wheelFxIsOnParameter, true);

			// Two frames of the prize effect pass before the wheel is hidden.
			yield return null;
			yield return null;

            //  Hide Wheel
            animator.SetTrigger("Hide");
			wheelNatureAnimator.SetBool("Restart", true);
			wheelFxAnimator.SetBool(wheelFxIsOnParameter, false);

			// Activated and placed at its parent's origin before flying.
			flyTo.gameObject.SetActive(true);

			flyTo.transform.localPosition = Vector3.zero;

			yield return null;

			// record wedge as seen
			if (!SaveService.instance.playerData.wedgesSeen.ContainsKey(finalWedge.boosterType.ToString()))
			{
				// wedgesSeen counts awards per booster type name, starting at 1 the first time a
				// type is seen.
				SaveService.instance.playerData.wedgesSeen.Add(finalWedge.boosterType.ToString(), 1);
			}else{
				SaveService.instance.playerData.wedgesSeen[finalWedge.boosterType.ToString()]++;
			}


			// Raised here when the prize is awarded, and also when the prize description popup
			// closes.
			if (ConfirmEvent != null)
			{
				ConfirmEvent();
			}

			// A random offset of up to curveIntensity in length bends each flight differently.
			flyTo.curveMod = (Vector3)(Random.insideUnitCircle * curveIntensity);
			flyTo.speed = 150;
			// The handler is removed before it is added, so repeated spins keep one
			// subscription on flyTo.
			flyTo.OnReachEnd -= OnFlyToReachEnd;
			flyTo.OnReachEnd += OnFlyToReachEnd;
			flyTo.StartFlySequence();
		}

		private void OnFlyToReachEnd(Vector3 position)
		{
			if (RewardEndedEvent != null)
			{
				RewardEndedEvent(position);
			}
		}

		private void UpdateWheelMarker(bool withSfx = true)
		{
			var markerRot = wheel.localRotation.eulerAngles.z;
			markerRot = markerRot % m_wheelWedgeDatabase.wedgeData.Length;
			wheelMarker.rotation = Quaternion.Euler(0, 0, markerRot);

			// Sound controls
			if (withSfx && lastSegmentTick != currentSegmentIndex && Time.realtimeSinceStartup - lastTickTime >= minTickInterval)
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
		/// Evaluates 2(1-t)t·P1 + t²·P2, a quadratic Bézier starting at 0, since b0 is always zero;
		/// with P1 0.5, P2 1 and t 0.5 it gives 0.25 + 0.25 = 0.5.
		/// </summary>
		private float CubicBezier(float P1, float P2, float t)
		{
			var b0 = 0 * Mathf.Pow(1 - t, 2);
			var b1 = 2 * (1 - t) * t * P1;
			var b2 = Mathf.Pow(t, 2) * P2;
			return b0 + b1 + b2;
		}

		private Vector2 CubicInterpolate(Vector2 P1, Vector2 P2, float t)
		{
			return new Vector2(CubicBezier(P1.x, P2.x, t), CubicBezier(P1.y, P2.y, t));
		}

		private float CubicInterpolateY(Vector2 P1, Vector2 P2, float t)
		{
			return new Vector2(CubicBezier(P1.x, P2.x, t), CubicBezier(P1.y, P2.y, t)).y;
		}

		/// <summary>
		/// Empty overrides, so calling Hide or Show on this popup does nothing; the wheel hides
		/// through the animator Hide trigger in PrizeSequence.
		/// </summary>
		protected override void Hide()
		{
		}

		protected override void Show()
		{
		}

		protected override void Update()
		{
			if(!isOn || isTransitioningIn || isTransitioningOut){
				return;
			}
            if (Input.GetMouseButtonDown(0))
			{
				touchStartTime = Time.realtimeSinceStartup;
				touchStartPos = Input.mousePosition;

				// determine if this spin began on the wheel or not
  
				if (Camera.main != null)
				{
					// The press counts as on the wheel when the collider Physics2D.OverlapPoint
					// finds at that world point is touchCollider; without a main camera every
					// press counts.
					Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
					Vector2 pointerOverlap = new Vector2(mousePosition.x,mousePosition.y);
					didTouchWheelOnMouseDown = Physics2D.OverlapPoint(pointerOverlap) == touchCollider;
				}
				else
				{
					didTouchWheelOnMouseDown = true;
				}
			}

			// fling input
			if (Input.GetMouseButtonUp(0))
			{
				OnMouseUp();
			}
		}

		private void OnMouseUp()
		{
			if (!spinButton.interactable) { return; }
			
			var didTouchWheel = false;
			var didSwipeOnWheel = false;
			
			if (Camera.main != null)
			{
				Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				Vector2 pointerOverlap = new Vector2(mousePosition.x,mousePosition.y);
				didTouchWheel = Physics2D.OverlapPoint(pointerOverlap) == touchCollider;
			}
			else
			{
				didTouchWheel = true;
			}

			if (touchStartTime != null && touchStartPos != null)
			{
				var timeDelta = Time.realtimeSinceStartup - touchStartTime.Value;
				var distDelta = (Input.mousePosition - touchStartPos.Value).magnitude;

				// A swipe is a release under 0.5 s and at least 20 pixels from the press, so 0.3 s
				// and 25 px requests a spin even off the wheel.
				if (timeDelta < 0.5f && distDelta >= 20) { didSwipeOnWheel = true; }
			}

			if ((didTouchWheel && didTouchWheelOnMouseDown) || didSwipeOnWheel)
			{
				OnSpinClicked();
			}
		}
	}
}
