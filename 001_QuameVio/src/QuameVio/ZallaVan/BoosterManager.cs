/*
 * Owns one live instance of each booster listed in the booster database and tracks the super
 * meter. Init must run first: it instantiates the booster prefabs, gives each one the shooter,
 * creates the activated list and subscribes to the launcher's thrown-bubble event. Store and wheel
 * activations call the booster and record it in m_activatedBoosters. When a bubble is thrown,
 * matching bubble boosters raise BoosterBubbleThrownEvent and all bubble boosters are then
 * cleared. GainSuperFill animates an effect toward the meter while a delayed coroutine adds the
 * fill, and UseSuper empties a full meter.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
	public class BoosterManager : MonoBehaviour
	{
		[SerializeField]
		private BoosterDatabase m_boosterDatabase;

		[SerializeField]
		private BoosterStoreDatabase m_boosterStoreDatabase;

		[SerializeField]
		private float m_superFlyToEffectDuration = 0.8f;

		[SerializeField]
		private ParticleEffectPoolable m_flyToEffectPrefab;

		[SerializeField]
		private Transform m_flyToEffectTarget;

		/// <summary>
		/// Index i holds the instance created from entry i of the database's boosterInfo array.
		/// </summary>
		private IBooster[] m_boosters;

		//Boosters that need to do something when the player throws a bubble after activating a booster
		private List<IBooster> m_activatedBoosters;

		public event Action<BubbleBooster> BoosterBubbleThrownEvent;

		/// <summary>
		/// True while at least one DelayedSuperFill coroutine is still waiting to apply its fill.
		/// </summary>
		public bool isSuperFilling
		{
			get
			{
				return m_superFillCount > 0;
			}
		}

		public bool isSuperEnabled
		{
			get;
			set;
		}

		public bool isSuperActivatable
		{
			get
			{
				// Every condition must hold. The null check on activeBubble comes before its
				// bubbleType is read.
				return isSuperEnabled &&
						zallavanBubbleShooter.bubbleShooter.bubbleQueue.activeBubble != null &&
						zallavanBubbleShooter.bubbleShooter.bubbleQueue.activeBubble.bubbleType == 1 && //Only if you have a red bubble in hand.
						!zallavanBubbleShooter.IsSegmentClear() &&
						!zallavanBubbleShooter.bubbleShooter.isGameOver;
			}
		}

		public bool isSpinPurchaseEnabled { get; set; }

		public event Action<float> SuperFillChangeEvent;

		/// <summary>
		/// Called when the meter becomes full, but only while the CLICK_TO_ACTIVATE_SUPER_ACTIVE
		/// constant is 0.
		/// </summary>
		public Action SuperButtonForce;
		private float m_superFill;
		public float superFill
		{
			get
			{
				return m_superFill;
			}
			set
			{
				float lastSuperFill = m_superFill;

				// Values are clamped to 0..1. For example, 0.9 plus 0.25 stores 1.0, and the
				// change event then fires once with 1.0. Setting the same value again fires
				// nothing.
				m_superFill = Mathf.Clamp01(value);

				//Fire the event that SBV is listening for to update the super button fill.
				if (lastSuperFill != m_superFill)
				{
					if (SuperFillChangeEvent != null)
						SuperFillChangeEvent(m_superFill);

					//Force the button push when you fill it up.
					if (SuperButtonForce != null && m_superFill >= 1.0f && GameConstants.ints["CLICK_TO_ACTIVATE_SUPER_ACTIVE"] == 0)
					{
						SuperButtonForce();
					}
				}
			}
		}

		public float fillMod
		{
			get;
			set;
		}

		public float superFillRate
		{
			get;
			private set;
		}

		public float superDrainRate
		{
			get;
			private set;
		}

		public IZallaVanBubbleShooter zallavanBubbleShooter
		{
			get;
			private set;
		}

		/// <summary>
		/// Must run before any other member is used, since m_boosters and m_activatedBoosters are
		/// created here. fillMod restarts at 1, so each gain adds the raw rate until something else
		/// changes it.
		/// </summary>
		public void Init(float superFillRate, float superDrainRate, IZallaVanBubbleShooter zallavanBubbleShooter)
		{
			isSuperEnabled = true;
			isSpinPurchaseEnabled = true;

			this.zallavanBubbleShooter = zallavanBubbleShooter;

			this.superFillRate = superFillRate;
			this.superDrainRate = superDrainRate;

			fillMod = 1.0f;

			m_boosters = new IBooster[m_boosterDatabase.boosterInfo.Length];
			for (int i = 0; i < m_boosterDatabase.boosterInfo.Length; i++)
			{
				// Each prefab becomes its own scene object and must carry a component that
				// implements IBooster.
				m_boosters[i] = Instantiate(m_boosterDatabase.boosterInfo[i].boosterPrefab).GetComponent<IBooster>();
				m_boosters[i].Init(zallavanBubbleShooter);
			}

			m_activatedBoosters = new List<IBooster>();

			// Hooks thrown bubbles so that activated bubble boosters can be reported and then
			// cleared.
			zallavanBubbleShooter.bubbleShooter.bubbleLauncher.BubbleThrownEvent += OnBubbleThrownEvent;
		}

		/// <summary>
		/// Succeeds only on a full meter. Emptying it goes through the setter, so listeners see the
		/// drop to 0.
		/// </summary>
		public bool UseSuper()
		{
			if (superFill >= 1.0f)
			{
				superFill = 0.0f;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Static, so the every-other-effect alternation on low-end devices is shared by all
		/// BoosterManager instances.
		/// </summary>
		private static int m_skipEffectCounter = 0;
		/// <summary>
		/// The fill lands after the same duration the flying effect takes, so the meter rises about
		/// when the effect arrives. The fill is applied even when the effect is skipped.
		/// </summary>
		public void GainSuperFill(Vector3 worldPosition)
		{
			StartCoroutine(SpawnFlyToMeterEffect(m_superFlyToEffectDuration, worldPosition));
			StartCoroutine(DelayedSuperFill(m_superFlyToEffectDuration));
		}

		private int m_superFillCount = 0;

		private IEnumerator DelayedSuperFill(float delay)
		{
			m_superFillCount++;

			yield return new WaitForSeconds(delay);

			// A full meter ignores further gains. For example, superFillRate 0.2 with fillMod 1.5
			// adds 0.3, so from 0.8 the meter clamps to 1.0, and the charged analytics and the
			// spinsCharged counter fire once.
			if (superFill < 1.0f)
			{
				superFill += superFillRate * fillMod;
				if (superFill >= 1.0f)
				{
					//ZALLAVAN SPIN CHARGED
					Sony.Analytics.SwrveNamedEvent("SpinWheel_charged");
					Sony.Analytics.Basic_Event("spinWheel_charged");
					UserLevelStats.spinsCharged++;
				}
			}

			m_superFillCount--;
		}

		private IEnumerator SpawnFlyToMeterEffect(float duration, Vector3 startPosition)
		{
			if (QualitySettingsService.IsLowEndDevice)
			{
				//Only spawn every other for low end devices.
				m_skipEffectCounter++;
				// The first call makes the counter 1 and spawns; the second makes it 2 and is
				// skipped; the pattern repeats.
				if (m_skipEffectCounter % 2 == 0)
					yield break;
			}

			// Keeps the timer/duration division below from using zero or a negative duration.
			if (duration <= 0.0f)
				duration = 0.1f;

			yield return new WaitForEndOfFrame();

			GameObject effect = PoolManager.GetInstance(m_flyToEffectPrefab.gameObject);
			effect.transform.position = startPosition;
			Vector3 startPos = effect.transform.position;
			Vector3 endPos = m_flyToEffectTarget.transform.position;
			float timer = 0.0f, slice = 0.0f;

			do
			{
				yield return new WaitForEndOfFrame();

				timer += Time.deltaTime;
				// slice runs from 0 to 1 over the duration. The do-while always moves the effect
				// for at least one frame.
				slice = Mathf.Clamp01(timer/duration);
				effect.transform.position = Vector3.Lerp(startPos, endPos, slice);
			}
			while (timer < duration);

			effect.transform.position = endPos;

			yield return new WaitForEndOfFrame();

			// The effect goes back to the pool instead of being destroyed.
			PoolManager.PoolObject(effect);
		}

		public void LoseSuperFill()
		{
			// The setter clamps the result at 0, so draining an empty meter leaves it at 0.
			superFill -= superDrainRate;
		}

		/// <summary>
		/// consumeOnActivate tells the caller whether to spend the booster now. It stays true even
		/// when no booster of that type exists. Bubble boosters report false because their use is
		/// signalled on the next matching throw.
		/// </summary>
		public void ActivateStoreBooster(BoosterType boosterType, out bool consumeOnActivate)
		{
			IBooster booster = GetBooster(boosterType);
			consumeOnActivate = true;
			if (booster != null)
			{
				booster.Activate(true);

				if (booster is BubbleBooster)
				{
					//Delegate takes care of it.
					consumeOnActivate = false;

					//Make sure only one bubble booster is activated at a time.
					m_activatedBoosters.RemoveAll(b => b is BubbleBooster);
				}

				m_activatedBoosters.Add(booster);
			}
		}

		/// <summary>
		/// Activates with the caller's animation choice and records the booster. An analytics spin
		/// event is sent only when a location other than NONE is given.
		/// </summary>
		public void ActivateWheelBooster(BoosterType boosterType, bool skipAnimation = false,
			SpinType location = SpinType.NONE, int levelNumber = 0)
		{
			IBooster booster = GetBooster(boosterType);
			booster.Activate(skipAnimation);

			m_activatedBoosters.Add(booster);

			if (location != SpinType.NONE)
				Sony.Analytics.Spin_Event(location, levelNumber, boosterType.ToString());
		}

		/// <summary>
		/// Linear search that returns the first instance of the type, or null when no database
		/// entry has it.
		/// </summary>
		public IBooster GetBooster(BoosterType boosterType)
		{
			for (int i = 0; i < m_boosters.Length; i++)
			{
				if (boosterType == m_boosters[i].boosterType)
					return m_boosters[i];
			}

			return null;
		}

		public bool IsBoosterActivated(BoosterType boosterType)
		{
			//Number of boosters currently activated are probably just going to be 2 (Super and aimline in BAOA) or 1 in main game so brute forcing this as a list should be fine.
			for (int i = 0; i < m_activatedBoosters.Count; i++)
			{
				// Nothing in this class removes non-bubble boosters from this list, so they keep
				// reporting as activated after use.
				if (m_activatedBoosters[i].boosterType == boosterType)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Checks whether the booster's type appears in the store database's type list.
		/// </summary>
		public bool IsAStoreBooster(IBooster booster)
		{
			for (int i = 0; i < m_boosterStoreDatabase.boosterTypes.Length; i++)
			{
				if (m_boosterStoreDatabase.boosterTypes[i] == booster.boosterType)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Each activated bubble booster whose bubbleType matches the thrown bubble raises the
		/// event. Afterwards all bubble boosters are cleared whether or not they matched, so a
		/// bubble booster lasts for one throw.
		/// </summary>
		private void OnBubbleThrownEvent(IBubble bubble)
		{
			for (int i = 0; i < m_activatedBoosters.Count; i++)
			{
				BubbleBooster booster = m_activatedBoosters[i] as BubbleBooster;
				if (booster != null && booster.bubbleType == bubble.bubbleType)
				{
					if (BoosterBubbleThrownEvent != null)
						BoosterBubbleThrownEvent(booster);
				}
			}

			m_activatedBoosters.RemoveAll(booster => booster is BubbleBooster);
		}
	}
}
