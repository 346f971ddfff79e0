/*
 * Runs a prize wheel popup that builds its wedges from a database, spins to a chosen wedge and
 * then hands out the prize. LoadWheel must run before the intro, because OnIntroStart reads the
 * stored database and target index to pick the final prize and then starts the spin at once.
 * SpinRoutine turns the wheel along an animation curve, updating the marker, label and tick sound
 * each frame, and then chains into PrizeSequence. PrizeSequence shows the prize, records it in the
 * save data, raises the confirm and spawn events and flies the booster icon to a target, raising
 * RewardEndedEvent when it arrives. The outro restores music, and OnOutroEnd resets the rotation
 * and destroys the wedges.
 */
using System.Collections;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
	public class WheelPopup : AnimatorPopup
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

		[Space(10f)]
		[SerializeField]
		private Transform wheel;

		[SerializeField]
		private Transform wedgeParent;

		[SerializeField]
		private Transform wheelMarker;

		[SerializeField]
		private ZallaVanLocalizer wheelLabel;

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
		private AnimatorPopup wedgePopup;

		[SerializeField]
		private Animator wheelNatureAnimator;

		[SerializeField]
		private Animator wheelFxAnimator;

		[SerializeField]
		private AudioClip wheelTickSfx;

		[SerializeField]
		private AudioClip clapSfx;

		/// <summary>
		/// Handle of the clap sound started in SpinRoutine, kept so OnOutroStart can stop it; it
		/// stays null if the sound was not started.
		/// </summary>
		private int? clapSfxId;

		[SerializeField]
		private AudioClip startSequenceBgm;

		[SerializeField]
		private AudioClip spinSfx;

		[SerializeField]
		private AudioClip prizeStingerSfx;

		[SerializeField]
		private int numberOfRevolutions = 5;

		[SerializeField]
		private float spinDuration = 4.5f;

		[SerializeField]
		private string wheelFxIsOnParameter = "On";

		[SerializeField]
		private BoosterDatabase m_boosterDatabase;

		[SerializeField]
		private FlyToThenEffect flyTo;

		[SerializeField]
		private float curveIntensity = 5f;

		[SerializeField]
		private Transform specialBubbleTarget;

		[SerializeField]
		private Transform queueBubblesTarget;

		private float minTickInterval = 0.1f;

		private int m_targetWedge;

		public WheelWedgeData finalWedge;

		private WheelWedgeDatabase m_wheelWedgeDatabase;

		private GameObject[] m_loadedWedges;

		/// <summary>
		/// Kept so that Spin can stop a running spin before starting another one.
		/// </summary>
		private Coroutine spinCoroutine;

		/// <summary>
		/// Index of the segment that last played a tick; it changes only when a tick actually
		/// plays, so a segment change skipped by the interval limit still ticks on a later frame.
		/// </summary>
		private int lastSegmentTick;

		private float lastTickTime;

		private bool spinEnabled;

		/// <summary>
		/// Both are null until the first press, so a release without a recorded press can never
		/// count as a swipe.
		/// </summary>
		private float? touchStartTime;

		private Vector3? touchStartPos;

		private bool cheatSpinActivated;

		private bool didTouchWheelOnMouseDown;

		public int targetWedge
		{
			get
			{
				return m_targetWedge;
			}
		}

		public int currentSegmentIndex
		{
			get;
			private set;
		}

		public event System.Action ConfirmEvent;

		public event System.Action<Vector3> RewardEndedEvent;

		public event System.Action SpawnBoosterEvent;

		/// <summary>
		/// Listeners added here are removed in OnDisable, so disabling and enabling the object
		/// again never stacks duplicate handlers. The flying icon stays hidden until PrizeSequence
		/// shows it.
		/// </summary>
		protected virtual void OnEnable()
		{
			if (spinButton)
			{
				spinButton.onClick.AddListener(OnSpinClicked);
			}
			if (m_prizeDescriptionPopup)
			{
				m_prizeDescriptionPopup.CloseEvent += OnConfirmButtonClicked;
			}
			if (flyTo)
			{
				flyTo.gameObject.SetActive(false);
			}
		}

		protected virtual void OnDisable()
		{
			if (spinButton)
			{
				spinButton.onClick.RemoveListener(OnSpinClicked);
			}
			if (m_prizeDescriptionPopup)
			{
				m_prizeDescriptionPopup.CloseEvent -= OnConfirmButtonClicked;
			}
		}

		public void LoadWheel(WheelWedgeDatabase wheelWedgeDatabase, int targetWedge)
		{
			LogIt.Jones("FYI - Hack to force bankrupt to never show up is active.");
			if (targetWedge == 0 || targetWedge == 12)
			{
				LogIt.Jones("**** Bankrupt has been picked. Force it to something else.  HACK is NOW RUNNING!");
				// Re-rolls the target uniformly over all wedge indices for as long as it is 0 or
				// 12.
				for (int attempts = 100; attempts > 0 && (targetWedge == 0 || targetWedge == 12); targetWedge = Random.Range(0, wheelWedgeDatabase.wedgeData.Length))
				{
				}
			}
			m_targetWedge = targetWedge;
			m_wheelWedgeDatabase = wheelWedgeDatabase;
			WheelWedgeData[] wedgeData = wheelWedgeDatabase.wedgeData;
			m_loadedWedges = new GameObject[wedgeData.Length];
			for (int i = 0; i < wedgeData.Length; i++)
			{
				WheelWedgeData wheelWedgeData = wedgeData[i];
				GameObject wedge = Object.Instantiate(m_wheelWedgePrefab);
				Image image = wedge.GetComponent<Image>();
				image.sprite = wheelWedgeData.texture;
				wedge.transform.SetParent(wedgeParent, false);
				// Uses integer division before negating, so with 12 wedges each wedge is 30
				// degrees and wedge i sits at -30*i degrees.
				float wedgeAngle = (float)(360 / wedgeData.Length) * -1f;
				float angle = (float)i * wedgeAngle;
				wedge.transform.localEulerAngles = new Vector3(0f, 0f, angle);
				m_loadedWedges[i] = wedge;
			}
		}

		private void UnloadWedges()
		{
			for (int i = 0; i < m_loadedWedges.Length; i++)
			{
				Object.Destroy(m_loadedWedges[i]);
			}
		}

		private void OnConfirmButtonClicked()
		{
			if (this.ConfirmEvent != null)
			{
				this.ConfirmEvent();
			}
		}

		private void OnSpinClicked()
		{
			if (spinEnabled)
			{
				spinButton.gameObject.SetActive(false);
				Spin();
			}
		}

		protected override void OnIntroStart()
		{
			base.OnIntroStart();
			// Exactly one of the two looks is on.
			wheelNatureAnimator.SetBool("Gold", gold);
			wheelNatureAnimator.SetBool("Normal", !gold);
			m_prizeDescriptionPopup.isOn = false;
			wedgePopup.isOn = false;
			blueScrimPopup.isOn = true;
			spinButton.gameObject.SetActive(true);
			spinButton.animator.SetTrigger("Normal");
			finalWedge = m_wheelWedgeDatabase.wedgeData[m_targetWedge];
			// A combo wedge is swapped for a special wedge drawn by weight (weightIndex) from
			// specialWedgeData. Only the text, art and fly target use the swapped wedge; the spin
			// still stops on m_targetWedge.
			if (finalWedge.boosterType == BoosterType.combo)
			{
				WeightedRaffle<WheelWedgeData> weightedRaffle = new WeightedRaffle<WheelWedgeData>();
				for (int i = 0; i < m_wheelWedgeDatabase.specialWedgeData.Length; i++)
				{
					weightedRaffle.Add(m_wheelWedgeDatabase.specialWedgeData[i], m_wheelWedgeDatabase.specialWedgeData[i].weightIndex);
				}
				finalWedge = weightedRaffle.Roll();
			}
			wedgeArt.sprite = finalWedge.texture;
			BoosterInfo boosterInfo = m_boosterDatabase.GetBoosterInfo(finalWedge.boosterType);
			// Plus-type boosters fly to the bubble queue with the icon visible. Every other
			// booster flies to the special bubble target with the icon hidden.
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
			// The spin starts as soon as the intro begins, without waiting for a tap.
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
			wedgePopup.isOn = false;
			if (clapSfxId.HasValue)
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
			// Resetting to zero matters because SpinRoutine computes its starting segment from the
			// current rotation.
			wheel.localRotation = Quaternion.Euler(0f, 0f, 0f);
			UnloadWedges();
			// Repositions the marker without a tick sound.
			UpdateWheelMarker(false);
		}

		private void Spin()
		{
			spinEnabled = false;
			wheelNatureAnimator.SetBool("Spin", true);
			if (spinCoroutine != null)
			{
				StopCoroutine(spinCoroutine);
			}
			spinCoroutine = StartCoroutine(SpinRoutine());
		}

		private IEnumerator SpinRoutine()
		{
			float segmentArcLength = 360f / (float)m_wheelWedgeDatabase.wedgeData.Length;
			// Full turns minus the target's offset. With 5 turns, 12 wedges and target 3, this is
			// 1800 - 90 = 1710, so if the curve reaches 1 at t = 1 the wheel ends at -1710
			// degrees, which reads back as 90 degrees, and 90 / 30 = index 3.
			float totalAngle = (float)(numberOfRevolutions * 360) - (float)m_targetWedge * segmentArcLength;
			float elapsedTime = 0f;
			float t = 0f;
			if (clapSfx && AudioManager.instance.PlaySoundEffect(clapSfx, 1f, true, out int sfxId))
			{
				clapSfxId = sfxId;
			}
			AudioManager.instance.StopBackgroundMusic();
			int? spinSFXId = null;
			if (spinSfx && AudioManager.instance.PlaySoundEffect(spinSfx, out int sfxId2))
			{
				spinSFXId = sfxId2;
			}
			// Segment index is the rotation rounded up, divided by the arc and taken modulo the
			// wedge count; for example 45 degrees / 30 gives 1.5, which truncates to 1.
			currentSegmentIndex = (int)((float)Mathf.CeilToInt(wheel.localRotation.eulerAngles.z) / segmentArcLength % (float)m_wheelWedgeDatabase.wedgeData.Length);
			lastSegmentTick = currentSegmentIndex;
			float timeScaleModifier = 1f;
			while (elapsedTime <= spinDuration)
			{
				// Uses unscaled time, so the spin runs at the same speed when Time.timeScale is
				// changed.
				elapsedTime += Time.unscaledDeltaTime * timeScaleModifier;
				if (Input.GetMouseButtonDown(0))
				{
					if (spinSFXId.HasValue)
					{
						// The id stays null if spinSfx is unset or PlaySoundEffect reported
						// failure, so there is nothing to stop then.
						AudioManager.instance.StopSoundEffect(spinSFXId.Value);
					}
					// A tap skips ahead. The clamp below turns this into t = 1, so the wheel snaps
					// to its final angle and the loop ends on the next frame.
					elapsedTime = spinDuration;
				}
				t = Mathf.Clamp01(elapsedTime / spinDuration);
				float angle = (0f - curve.Evaluate(t)) * totalAngle;
				wheel.localRotation = Quaternion.Euler(0f, 0f, angle);
				UpdateWheelMarker();
				currentSegmentIndex = (int)((float)Mathf.CeilToInt(wheel.localRotation.eulerAngles.z) / segmentArcLength % (float)m_wheelWedgeDatabase.wedgeData.Length);
				WheelWedgeData wedgeData = m_wheelWedgeDatabase.wedgeData[currentSegmentIndex];
				BoosterInfo boosterInfo = m_boosterDatabase.GetBoosterInfo(wedgeData.boosterType);
				if (wedgeData != null)
				{
					wheelLabel.id = boosterInfo.nameId;
				}
				else
				{
					wheelLabel.id = string.Empty;
				}
				// One step per frame.
				yield return null;
			}
			wheelNatureAnimator.SetBool("Spin", false);
			// The wheel has stopped here; the prize sequence runs inside this coroutine, so
			// stopping spinCoroutine also stops the prize sequence if it is still waiting.
			yield return StartCoroutine(PrizeSequence());
		}

		private IEnumerator PrizeSequence()
		{
			if (prizeStingerSfx)
			{
				AudioManager.instance.PlaySoundEffect(prizeStingerSfx);
			}
			wheelFxAnimator.SetBool(wheelFxIsOnParameter, true);
			// Real-time waits, so the one-second pauses are not affected by the time scale.
			yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(1f));
			wedgePopup.isOn = true;
			yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(1f));
			animator.SetTrigger("Hide");
			wheelNatureAnimator.SetBool("Restart", true);
			wheelFxAnimator.SetBool(wheelFxIsOnParameter, false);
			flyTo.gameObject.SetActive(true);
			flyTo.transform.localPosition = Vector3.zero;
			// Counts how often each booster type was won, keyed by the enum name; the first win
			// adds the entry with a count of 1.
			if (SaveService.instance.playerData.wedgesSeen.ContainsKey(finalWedge.boosterType.ToString()))
			{
				SaveService.instance.playerData.wedgesSeen[finalWedge.boosterType.ToString()]++;
			}
			else
			{
				SaveService.instance.playerData.wedgesSeen.Add(finalWedge.boosterType.ToString(), 1);
			}
			if (this.ConfirmEvent != null)
			{
				this.ConfirmEvent();
			}
			if (this.SpawnBoosterEvent != null)
			{
				this.SpawnBoosterEvent();
			}
			// A random offset inside a circle of radius curveIntensity gives each flight a
			// different arc.
			flyTo.curveMod = (Vector3)(Random.insideUnitCircle * curveIntensity);
			flyTo.speed = 150f;
			// The handler is removed before it is added, so repeated showings on the same flyTo
			// keep a single subscription.
			flyTo.OnReachEnd -= OnFlyToReachEnd;
			flyTo.OnReachEnd += OnFlyToReachEnd;
			flyTo.StartFlySequence();
		}

		private void OnFlyToReachEnd(Vector3 position)
		{
			if (this.RewardEndedEvent != null)
			{
				this.RewardEndedEvent(position);
			}
		}

		/// <summary>
		/// The marker follows the wheel's angle taken modulo the wedge count. A tick plays only
		/// when the segment has changed and at least minTickInterval (0.1 s of real time) has
		/// passed since the last tick.
		/// </summary>
		private void UpdateWheelMarker(bool withSfx = true)
		{
			float angle = wheel.localRotation.eulerAngles.z;
			angle %= (float)m_wheelWedgeDatabase.wedgeData.Length;
			wheelMarker.rotation = Quaternion.Euler(0f, 0f, angle);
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

		private float CubicBezier(float P1, float P2, float t)
		{
			float start = (1f - t) * (1f - t) * 0f;
			float middle = 2f * (1f - t) * t * P1;
			float end = t * t * P2;
			return start + middle + end;
		}

		private Vector2 CubicInterpolate(Vector2 P1, Vector2 P2, float t)
		{
			float x = CubicBezier(P1.x, P2.x, t);
			float y = CubicBezier(P1.y, P2.y, t);
			return new Vector2(x, y);
		}

		private float CubicInterpolateY(Vector2 P1, Vector2 P2, float t)
		{
			float x = CubicBezier(P1.x, P2.x, t);
			float y = CubicBezier(P1.y, P2.y, t);
			return new Vector2(x, y).y;
		}

		/// <summary>
		/// Empty overrides, so no base Hide or Show behaviour runs for this popup.
		/// </summary>
		protected override void Hide()
		{
		}

		protected override void Show()
		{
		}

		protected override void Update()
		{
			// Input is ignored while the popup is hidden or animating in or out.
			if (!isOn || isTransitioningIn || isTransitioningOut)
			{
				return;
			}
			if (Input.GetMouseButtonDown(0))
			{
				touchStartTime = Time.realtimeSinceStartup;
				touchStartPos = Input.mousePosition;
				if (Camera.main != null)
				{
					Vector3 vector = Camera.main.ScreenToWorldPoint(Input.mousePosition);
					Vector2 point = new Vector2(vector.x, vector.y);
					// Records whether the press began on the wheel's collider. With no main
					// camera, any press counts as a wheel press.
					didTouchWheelOnMouseDown = (Physics2D.OverlapPoint(point) == touchCollider);
				}
				else
				{
					didTouchWheelOnMouseDown = true;
				}
			}
			if (Input.GetMouseButtonUp(0))
			{
				OnMouseUp();
			}
		}

		/// <summary>
		/// A spin is requested if both the press and the release are on the wheel, or if the
		/// gesture is a swipe anywhere: under 0.5 s long and at least 20 screen pixels.
		/// OnSpinClicked still refuses the request unless spinEnabled is set.
		/// </summary>
		private void OnMouseUp()
		{
			if (!spinButton.interactable)
			{
				return;
			}
			bool touchedWheel = false;
			bool swiped = false;
			if (Camera.main != null)
			{
				Vector3 vector = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				Vector2 point = new Vector2(vector.x, vector.y);
				if (Physics2D.OverlapPoint(point) == touchCollider)
				{
					touchedWheel = true;
				}
			}
			else
			{
				touchedWheel = true;
			}
			if (touchStartTime.HasValue && touchStartPos.HasValue)
			{
				float duration = Time.realtimeSinceStartup - touchStartTime.Value;
				float magnitude = (Input.mousePosition - touchStartPos.Value).magnitude;
				if (duration < 0.5f && magnitude >= 20f)
				{
					swiped = true;
				}
			}
			if ((touchedWheel && didTouchWheelOnMouseDown) || swiped)
			{
				OnSpinClicked();
			}
		}
	}
}
