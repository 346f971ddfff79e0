using System;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Picks colours for the random bubbles of one RandomType group, by six colour weights. The
	/// group's shared colour (the active random bubble colour) is drawn on first use and kept until
	/// ResetActiveRandomBubble. Change events fire only when a value actually changes.
	/// </summary>
	[Serializable]
	public class ColorRandomizer
	{
		private RandomType m_randomType;
		private RandomMethod m_randomMethod;
		private float m_blueRandomWeight = 1f;
		private float m_redRandomWeight = 1f;
		private float m_greenRandomWeight = 1f;
		private float m_yellowRandomWeight = 1f;
		private float m_purpleRandomWeight;
		private float m_tealRandomWeight;

		[NonSerialized]
		private BubbleColorMask? m_activeColor;
		[NonSerialized]
		private BubbleColorMask? m_complementOnceColor;

		public event Action<RandomMethod> RandomMethodChangedEvent;
		public event Action<float> BlueRandomWeightChangedEvent;
		public event Action<float> RedRandomWeightChangedEvent;
		public event Action<float> GreenRandomWeightChangedEvent;
		public event Action<float> YellowRandomWeightChangedEvent;
		public event Action<float> PurpleRandomWeightChangedEvent;
		public event Action<float> TealRandomWeightChangedEvent;

		public ColorRandomizer()
		{
		}

		public ColorRandomizer(RandomType randomType)
		{
			m_randomType = randomType;
		}

		public ColorRandomizer(RandomType randomType, RandomMethod randomMethod, float blueRandomWeight, float redRandomWeight, float greenRandomWeight, float yellowRandomWeight, float purpleRandomWeight, float tealRandomWeight)
		{
			m_randomType = randomType;
			m_randomMethod = randomMethod;
			m_blueRandomWeight = blueRandomWeight;
			m_redRandomWeight = redRandomWeight;
			m_greenRandomWeight = greenRandomWeight;
			m_yellowRandomWeight = yellowRandomWeight;
			m_purpleRandomWeight = purpleRandomWeight;
			m_tealRandomWeight = tealRandomWeight;
		}

		#region Properties
		public RandomType randomType
		{
			get { return m_randomType; }
			set { m_randomType = value; }
		}

		public RandomMethod randomMethod
		{
			get { return m_randomMethod; }
			set
			{
				RandomMethod oldValue = m_randomMethod;
				m_randomMethod = value;
				if (oldValue != m_randomMethod && RandomMethodChangedEvent != null)
				{
					RandomMethodChangedEvent(m_randomMethod);
				}
			}
		}

		public float blueRandomWeight
		{
			get { return m_blueRandomWeight; }
			set { SetWeight(ref m_blueRandomWeight, value, BlueRandomWeightChangedEvent); }
		}

		public float redRandomWeight
		{
			get { return m_redRandomWeight; }
			set { SetWeight(ref m_redRandomWeight, value, RedRandomWeightChangedEvent); }
		}

		public float greenRandomWeight
		{
			get { return m_greenRandomWeight; }
			set { SetWeight(ref m_greenRandomWeight, value, GreenRandomWeightChangedEvent); }
		}

		public float yellowRandomWeight
		{
			get { return m_yellowRandomWeight; }
			set { SetWeight(ref m_yellowRandomWeight, value, YellowRandomWeightChangedEvent); }
		}

		public float purpleRandomWeight
		{
			get { return m_purpleRandomWeight; }
			set { SetWeight(ref m_purpleRandomWeight, value, PurpleRandomWeightChangedEvent); }
		}

		public float tealRandomWeight
		{
			get { return m_tealRandomWeight; }
			set { SetWeight(ref m_tealRandomWeight, value, TealRandomWeightChangedEvent); }
		}
		#endregion

		/// <summary>
		/// Forgets the group's shared colour and complement colour; the next draw picks new ones.
		/// </summary>
		public void ResetActiveRandomBubble()
		{
			m_activeColor = null;
			m_complementOnceColor = null;
		}

		/// <summary>
		/// Weight: a fresh weighted colour per call. HTM and COMPLEMENT: the group's shared colour.
		/// </summary>
		public BubbleColorMask GetRandomColor()
		{
			if (m_randomMethod == RandomMethod.Weight)
			{
				return Draw(BubbleColorMask.None);
			}
			return GetActiveColor();
		}

		/// <summary>
		/// A colour other than the shared one, drawn once and then kept for every caller.
		/// </summary>
		public BubbleColorMask GetRandomComplementOnce()
		{
			if (!m_complementOnceColor.HasValue)
			{
				m_complementOnceColor = Draw(GetActiveColor());
			}
			return m_complementOnceColor.Value;
		}

		/// <summary>
		/// A colour other than the shared one, drawn anew on each call.
		/// </summary>
		public BubbleColorMask GetRandomComplementEach()
		{
			return Draw(GetActiveColor());
		}

		private BubbleColorMask GetActiveColor()
		{
			if (!m_activeColor.HasValue)
			{
				m_activeColor = Draw(BubbleColorMask.None);
			}
			return m_activeColor.Value;
		}

		/// <summary>
		/// Weighted draw among the six colours, leaving out the excluded ones. When no allowed colour
		/// has weight, any allowed colour is drawn evenly; None when nothing is allowed.
		/// </summary>
		private BubbleColorMask Draw(BubbleColorMask excluded)
		{
			List<ColorWeight> candidates = new List<ColorWeight>();
			AddCandidate(candidates, BubbleColorMask.Blue, m_blueRandomWeight, excluded);
			AddCandidate(candidates, BubbleColorMask.Red, m_redRandomWeight, excluded);
			AddCandidate(candidates, BubbleColorMask.Green, m_greenRandomWeight, excluded);
			AddCandidate(candidates, BubbleColorMask.Yellow, m_yellowRandomWeight, excluded);
			AddCandidate(candidates, BubbleColorMask.Purple, m_purpleRandomWeight, excluded);
			AddCandidate(candidates, BubbleColorMask.Teal, m_tealRandomWeight, excluded);

			float total = 0f;
			foreach (ColorWeight candidate in candidates)
			{
				total += candidate.weight;
			}

			if (total <= 0f)
			{
				BubbleColorMask[] all = { BubbleColorMask.Blue, BubbleColorMask.Red, BubbleColorMask.Green, BubbleColorMask.Yellow, BubbleColorMask.Purple, BubbleColorMask.Teal };
				List<BubbleColorMask> allowed = new List<BubbleColorMask>();
				foreach (BubbleColorMask color in all)
				{
					if ((color & excluded) == 0)
					{
						allowed.Add(color);
					}
				}
				return allowed.Count == 0 ? BubbleColorMask.None : allowed[UnityEngine.Random.Range(0, allowed.Count)];
			}

			float value = UnityEngine.Random.Range(0f, total);
			foreach (ColorWeight candidate in candidates)
			{
				if (value < candidate.weight)
				{
					return candidate.color;
				}
				value -= candidate.weight;
			}
			return candidates[candidates.Count - 1].color;
		}

		private static void AddCandidate(List<ColorWeight> candidates, BubbleColorMask color, float weight, BubbleColorMask excluded)
		{
			if (weight > 0f && (color & excluded) == 0)
			{
				candidates.Add(new ColorWeight(color, weight));
			}
		}

		private static void SetWeight(ref float field, float value, Action<float> changedEvent)
		{
			float oldValue = field;
			field = value;
			if (oldValue != field && changedEvent != null)
			{
				changedEvent(field);
			}
		}
	}
}
